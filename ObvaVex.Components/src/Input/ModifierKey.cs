namespace ObvaVex.Components.Input
{
    /// <summary>Modifier key to be used when using a keyboard shortcut.</summary>
    [System.Flags]
    public enum ModifierKey
    {
        /// <summary>No key pressed.</summary>
        None = 0,
        /// <summary>The ALT key.</summary>
        Alt = 1,
        /// <summary>The CONTROL key.</summary>
        Control = 2,
        /// <summary>The SHIFT key.</summary>
        Shift = 4,
        /// <summary>The WINDOWS key.</summary>
        Windows = 8
    }
}
