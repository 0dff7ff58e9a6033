namespace ObvaVex.Components.Services
{
    /// <summary>Interface to be used on drop/drop operation to get container and dragged items ids.</summary>
    public interface IDroppableParentContainer
    {
        /// <summary>Call the Do Drop opertion on container.</summary>
        /// <param name="dataOrig">Data that have been dragged.</param>
        /// <param name="dataDestination">Parent data containing that have been dragged.</param>
        /// <param name="buttonState">State of the mouse buttons.</param>
        /// <returns>True if the drop operation was successfull.</returns>
        bool DoDrop(object dataOrig, object dataDestination, MouseButtonPressed buttonState);
    }
}
