namespace ObvaVex.Mobile.Views.Contracts
{
    /// <summary>
    /// A page that tells whether it is off the screen.
    /// </summary>
    public interface IIsDisappeared
    {
        /// <summary>Gets whether the page has disappeared (and not appeared again since).</summary>
        bool IsDisappeared { get; }
    }
}
