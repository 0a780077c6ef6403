/*
 * FTP security modes: none, explicit SSL/TLS, or implicit SSL/TLS.
 */
namespace PriraTor.Connectors.Ftp.Types
{
    internal enum SecurityTypes
    {
        NoSecurity,
        ExplicitSSLTLS,
        ImplicitSSLTLS
    }
}
