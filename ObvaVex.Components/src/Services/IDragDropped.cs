namespace ObvaVex.Components.Services
{
    /// <summary>Generic interface to be used in a drag drop operation.</summary>
    public interface IDragDropped
    {
        /// <summary>Method called when a drop happens on an UI Element defined with this service.</summary>
        /// <param name="data">Data dropped.</param>
        /// <param name="buttonState">Button pressed during drag/drop.</param>
        void OnDropped(object data, MouseButtonPressed buttonState);
    }
}
