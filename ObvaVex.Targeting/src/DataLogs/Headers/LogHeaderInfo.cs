using System;

namespace ObvaVex.Targeting.DataLogs.Headers
{
    public class LogHeaderInfo
    {
        public const uint SIZE = 8 + 1 + 1 + 2;

        //DEVICE UUID (64 bits - 8 bytes)
        public UInt64 DeviceUUID { get; set; }

        //LOG KIND (8 bits - 1 byte)
        public LogKind LogKind { get; set; }

        //Version (8 bits - 1 byte)
        public byte Version { get; set; }

        //LOG Header Length (16 bits - 2 bytes)
        public UInt16 Length { get; set; }
    }
}
