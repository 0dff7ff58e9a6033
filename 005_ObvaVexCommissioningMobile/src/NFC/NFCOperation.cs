namespace ObvaVex.Commissioning.Mobile.NFC
{
    public enum NFCOperation
    {
        Auth,
        ReadHeader,
        ReadParametersData,
        ReadHeaderAndCacheData,
        ReadCachedParametersData,
        Write,
        WriteHeader,
        WriteAllData,
        SetPassword,
        ChangePassword,
        RemovePassword,
        AuthPerformed,
        ReadHeaderPerformed,
        ReadParametersDataPerformed,
        ReadHeaderAndCacheDataPerformed,
        ReadCachedParametersDataPerformed,
        WritePerformed,
        WriteHeaderPerformed,
        WriteAllDataPerformed,
        SetPasswordPerformed,
        ChangePasswordPerformed,
        RemovePasswordPerformed,
    }
}
