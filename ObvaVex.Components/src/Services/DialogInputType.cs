namespace ObvaVex.Components.Services
{
    /// <summary>Type of the input.</summary>
    public enum DialogInputType
    {
        /// <summary>Default input. Single line of any character.</summary>
        Default,
        /// <summary>Input is checked to be a valid e-mail address.</summary>
        Email,
        /// <summary>Input is checked to be a number.</summary>
        Number,
        /// <summary>Input is checked to be a decimal number.</summary>
        DecimalNumber,
        /// <summary>All input will be replaces by *.</summary>
        Password,
        /// <summary>Numerical keyboard is shown and input will be replaces by *.</summary>
        NumericPassword,
        /// <summary>Numerical keyboard is shown; input is checked to be a positive number.</summary>
        Positive,
        /// <summary>Input is shown but can not be changed.</summary>
        ReadOnly,
        /// <summary>Input is checked to be an IP address.</summary>
        IPAddress,
        /// <summary>Default input (same as <see cref="Default"/>).</summary>
        Normal = Default
    }
}
