namespace ObvaVex.Communication
{
    /// <summary>
    /// Status of a communication channel
    /// </summary>
    public enum ConnectionStatus
    {
        Off,
        On
    }
}
