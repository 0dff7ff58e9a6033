namespace ObvaVex.Components.Input
{
    /// <summary>Mouse button to be used when using a keyboard shortcut.</summary>
    public enum MouseKey
    {
        /// <summary>No key pressed.</summary>
        None,
        /// <summary>Left mouse.</summary>
        Left,
        /// <summary>Middle mouse.</summary>
        Middle,
        /// <summary>Right mouse.</summary>
        Right
    }
}
