namespace ObvaVex.Components.Services
{
    /// <summary>Interface to be used to create a drop container for bounded elements.</summary>
    public interface IDroppableContainer
    {
        /// <summary>Checks if an Element can be dropped on this container and gets the next Element that can be dropped.</summary>
        /// <param name="element">Element to be checked.</param>
        /// <returns>The next element that can be droped or empty if the current element cannot be dropped in this container.</returns>
        string CanDrop(object element);

        /// <summary>Do the drop operation in this container.</summary>
        /// <param name="data">The element to be dropped.</param>
        /// <param name="buttonState">The mouse key pressed during the drag/drop operation.</param>
        /// <returns>True if the drop was successful.</returns>
        bool DoDrop(object data, MouseButtonPressed buttonState);
    }
}
