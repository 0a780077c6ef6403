/*
 * Data-connection modes for FTP: active or passive.
 */
namespace PriraTor.Connectors.Ftp.Types
{
    internal enum ConnectionTypes
    {
        Active,
        Passive
    }
}
