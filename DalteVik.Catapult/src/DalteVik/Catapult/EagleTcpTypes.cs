using System.Net.Sockets;

namespace DalteVik.Catapult
{
    /// <summary>
    /// Compression level to use for all compressed communications
    /// </summary>
    public enum CompressionLevel
    {
        None = 0,
        Level_1 = 1,
        Level_2 = 2,
        Level_3 = 3,
        Level_4 = 4,
        Level_5 = 5,
        Level_6 = 6,
        Level_7 = 7,
        Level_8 = 8,
        Level_9 = 9
    }

    /// <summary>
    /// Defines which communications will be compressed by Eagle
    /// </summary>
    public enum CompressionOptions
    {
        None = 0,
        Send = 1,
        Receive = 2,
        Both = 3
    }

    /// <summary>
    /// Supported Terminal Types
    /// </summary>
    public enum DynamicTerminalType
    {
        DHCP = 1,
        ESOA = 2
    }

    /// <summary>
    /// Defines which communications will be encrypted by Eagle
    /// </summary>
    public enum EncryptionOptions
    {
        None = 0,
        Send = 1,
        Receive = 2,
        Both = 3
    }

    /// <summary>
    /// Methods for logging the perfomance of server connections
    /// </summary>
    public delegate void RawReceiveDelegate(string status);
    public delegate void RawReceiveStatsDelegate(string status);
    public delegate void RawSendDelegate(string status);
    public delegate void RawSendStatsDelegate(string status);

    /// <summary>
    /// Interface implementation for dynamic terminal support
    /// </summary>
    public interface IDynamicTerminal {
        DynamicTerminalType TerminalType { get; }
        string TerminalGuid { get; set; }
        int TerminalNumber { get; }
        string TerminalNumberEncoded();
        string TcpHandshakeString();
    }
}
