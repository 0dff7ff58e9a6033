namespace ObvaVex.Components.Services
{
    /// <summary>Operating systems.</summary>
    public enum PlatformOS
    {
        /// <summary>Microsoft Windows family (7, 8, 10).</summary>
        Windows,
        /// <summary>Linux family (Ubuntu, Fedora, CentOS, etc.)</summary>
        Linux,
        /// <summary>Mac OS (OS X, macOS).</summary>
        MacOS,
        /// <summary>Android mobile OS.</summary>
        Android,
        /// <summary>Apple mobile OS.</summary>
        iOS,
        /// <summary>Microsoft mobile OS.</summary>
        WinPhone
    }
}
