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
        NumericPassword
    }
}
