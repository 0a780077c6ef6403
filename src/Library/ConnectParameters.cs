/*
 * Carries the server, port, credentials, security and connection types, and connect timeout that
 * FtpUtil checks and passes to FtpSession.Connect.
 */
using PriraTor.Connectors.Ftp.Types;

namespace PriraTor.Connectors.Ftp.Library
{
    class ConnectParameters
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public SecurityTypes SecurityType { get; set; }
        public ConnectionTypes ConnectionType { get; set; }
        public int ConnectTimeout { get; set; }
    }
}
