namespace ObvaVex.Mobile.NFC
{
    /// <summary>
    /// What the password of a tag protects
    /// </summary>
    public enum AuthStatus
    {
        NotProtected,
        WriteProtected,
        ReadWriteProtected
    }
}
