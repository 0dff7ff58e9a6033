namespace ObvaVex.Components.Services
{
    /// <summary>Defines which button to be attached in MessageBox.</summary>
    public enum DialogButton
    {
        /// <summary>No buttons will be attached.</summary>
        None,
        /// <summary>OK Buttons will be attached.</summary>
        OK,
        /// <summary>OK, Cancel buttons will be attached.</summary>
        OKCancel,
        /// <summary>Yes, No, Cancel buttons will be attached.</summary>
        YesNoCancel,
        /// <summary>Yes, No buttons will be attached.</summary>
        YesNo,
        /// <summary>Yes, Yes to All, No, No to All buttons will be attached.</summary>
        YesNoAll,
        /// <summary>Abort, Retry, Ignore buttons will be attached.</summary>
        AbortRetryIgnore,
        /// <summary>Retry, Cancel buttons will be attached.</summary>
        RetryCancel,
        /// <summary>OK, Cancel, Ignore buttons will be attached.</summary>
        OkCancelIgnore,
        /// <summary>OK button will be attached (same as <see cref="OK"/>).</summary>
        Ok = OK,
        /// <summary>OK, Cancel buttons will be attached (same as <see cref="OKCancel"/>).</summary>
        OkCancel = OKCancel
    }
}
