namespace ObvaVex.Components.Services
{
    /// <summary>Represents which button was pressed when closing the message window.</summary>
    public enum DialogResult
    {
        /// <summary>No button pressed (message window closed via other means).</summary>
        None,
        /// <summary>OK button pressed.</summary>
        OK,
        /// <summary>Cancel button pressed.</summary>
        Cancel,
        /// <summary>Yes button pressed.</summary>
        Yes,
        /// <summary>YesAll button pressed.</summary>
        YesAll,
        /// <summary>No button pressed.</summary>
        No,
        /// <summary>NonAll button pressed.</summary>
        NoAll,
        /// <summary>OK button pressed (same as <see cref="OK"/>).</summary>
        Ok = OK
    }
}
