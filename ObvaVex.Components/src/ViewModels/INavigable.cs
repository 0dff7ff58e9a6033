namespace ObvaVex.Components.ViewModels
{
    /// <summary>General view that can be used in a View Model or can be a completely standalone element.</summary>
    public interface INavigable
    {
        /// <summary>Gets or sets the binding id for this view.</summary>
        string BindId { get; set; }
    }
}
