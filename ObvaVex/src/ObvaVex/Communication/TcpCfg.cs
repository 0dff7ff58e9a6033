namespace ObvaVex.Communication
{
    /// <summary>
    /// Address of a target reached over TCP
    /// </summary>
    public class TcpCfg
    {
        /// <summary>
        /// Host name or IP address of the target
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// TCP port of the target
        /// </summary>
        public int HostPort { get; set; }
    }
}
