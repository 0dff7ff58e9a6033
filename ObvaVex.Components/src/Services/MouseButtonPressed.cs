namespace ObvaVex.Components.Services
{
    /// <summary>Mouse key used in a keyboard shortcut.</summary>
    public enum MouseButtonPressed
    {
        /// <summary>No keys were pressed.</summary>
        None,
        /// <summary>Left button pressed.</summary>
        Left,
        /// <summary>Center button pressed.</summary>
        Center,
        /// <summary>Right button pressed.</summary>
        Right
    }
}
