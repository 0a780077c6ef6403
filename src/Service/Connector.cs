/*
 * Defines the FTP connector's connection settings, registers the download, browse and upload
 * providers, and opens connected FtpSession objects for them. Each provider is built with this
 * connector and calls CreateAndConnectSession per request. That method reads the settings through
 * ParseConnectionSettings, connects, and hands back a session only when the connection succeeded.
 * CheckUserAuth uses the same path as a connection test. The heartbeat, load and unload hooks do
 * no work and report success.
 */
using System;
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Ftp.Service.Actions;
using PriraTor.Connectors.Ftp.Types;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Ftp.Service
{
	public class Connector : IConnector
	{
		private const string SERVER = "Server";
		private const string PORT = "Port";
		private const string USERNAME = "Username";
		private const string PASSWORD = "Password";
		private const string SECURITY_TYPE = "SecurityType";
		private const string CONNECTION_TYPE = "ConnectionType";
		private const string CONNECT_TIMEOUT = "ConnectTimeout";

		public string Id { get; } = "FTP";
		public string DisplayName { get; } = "FTP";
		public string Description { get; } = "FTP Connector";

		public void RegisterActions ( IContext context, IConnectorActions actions )
		{
			// Each factory passes this connector in, which is how the providers reach
			// CreateAndConnectSession.
			actions.RegsiterType<IDownload, FileDownloadProvider> ( ( ) => new FileDownloadProvider ( this ) );
			actions.RegsiterType<IBrowse, FileAndFolderBrowseProvider> ( ( ) => new FileAndFolderBrowseProvider ( this ) );
			actions.RegsiterType<IUpload, UploadDocumentProvider> ( ( ) => new UploadDocumentProvider ( this ) );
		}

		public bool SettingDefinitions ( IContext context, ISettings connection_settings )
		{
			connection_settings.AddTextSetting ( SERVER, "Server", "Enter the FTP server hostname or IP address.", TextBoxValidations.None, "" );
			connection_settings.AddTextSetting ( PORT, "Port", "Enter the FTP server's port (usually 21).", TextBoxValidations.PositiveInteger, "21" );
			connection_settings.AddTextSetting ( USERNAME, "Username", "Enter the FTP username.", TextBoxValidations.None, "" );
			connection_settings.AddPasswordSetting ( PASSWORD, "Password", "Enter the FTP user password.", "" );
			// The defaults come from the converters' ToName, so each default value is one of the
			// listed names and parses back through FromName.
			connection_settings.AddListSetting ( SECURITY_TYPE, "Security Type", "Select the security type to use when connecting to the FTP Server, default is None.", SecurityTypesConverter.ToName ( SecurityTypes.NoSecurity ), SecurityTypesConverter.GetNames ( ) );
			connection_settings.AddListSetting ( CONNECTION_TYPE, "Connection Type", "The connection type the FTP server supports.", ConnectionTypesConverter.ToName ( ConnectionTypes.Passive ), ConnectionTypesConverter.GetNames ( ) );
			connection_settings.AddTextSetting ( CONNECT_TIMEOUT, "Connect Timeout", "Enter the maximum time in seconds that will be allowed to establish the connection, default is 30.", TextBoxValidations.PositiveInteger, "30" );

			return true;
		}

		/// <summary>
		/// Returns true only with a connected session in ftp_session, which the caller then owns
		/// and must dispose. On false, ftp_session is null and error_message says why. Exceptions
		/// are logged and turned into the error message rather than propagated, including unknown
		/// list names thrown while parsing settings.
		/// </summary>
		internal bool CreateAndConnectSession ( IContext context, ISettings connection_settings, out FtpSession ftp_session, out string error_message )
		{
			var is_connected = false;
			ftp_session = null;

			try
			{
				var connect_params = ParseConnectionSettings ( connection_settings );

				ftp_session = new FtpSession ( context );

				is_connected = ftp_session.Connect ( connect_params, out error_message );
			}
			catch ( Exception exception )
			{
				context.LogException ( LogLevel.Error, exception , false);

				error_message = exception.Message;
			}
			finally
			{
				// The finally block disposes a session that was created but failed to connect or
				// threw, so a false result never leaves an open session behind.
				if ( !is_connected )
				{
					ftp_session?.Dispose ( );

					ftp_session = null;
				}
			}

			return is_connected;
		}

		/// <summary>
		/// 21 and 30 are passed to ValueAsInt32 as the defaults for port and timeout. The two list
		/// settings go through FromName, which throws for any name it does not know.
		/// </summary>
		private static ConnectParameters ParseConnectionSettings ( ISettings connection_settings )
		{
			return new ConnectParameters
			{
				Server   = connection_settings[SERVER].Value,
				Port     = connection_settings[PORT].ValueAsInt32 ( 21 ),
				Username = connection_settings[USERNAME].Value,
				Password = connection_settings[PASSWORD].Value,

				SecurityType   = SecurityTypesConverter.FromName ( connection_settings[SECURITY_TYPE].Value ),
				ConnectionType = ConnectionTypesConverter.FromName ( connection_settings[CONNECTION_TYPE].Value ),

				ConnectTimeout = connection_settings[CONNECT_TIMEOUT].ValueAsInt32 ( 30 )
			};
		}

		public bool Heartbeat ( IContext context )
		{
			return true;
		}

		public bool InteractiveAuthorisationParameters ( IContext context, ISettings connection_settings, InteractiveAuthorisationParameters authorisation_parameters )
		{
			// No interactive sign-in is requested, since the credentials are plain connection
			// settings.
			authorisation_parameters.Type = InteractiveAuthorisationTypes.None;

			return true;
		}

		public ActionResult CheckUserAuth ( IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation )
		{
			try
			{
				// A successful connection is the whole check, and the session is disposed straight
				// away.
				if ( CreateAndConnectSession ( context, connection_settings, out var session, out var error ) )
				{
					using ( session ) return new ActionResult ( StatusCodes.Success );
				}
				else
				{
					return new ActionResult ( StatusCodes.Failure, error );
				}
			}
			catch ( Exception exception )
			{
				context.LogException ( LogLevel.Error, exception, false );
				return new ActionResult ( StatusCodes.Failure, exception.Message );
			}
		}

		public bool Load ( IContext context )
		{
			return true;
		}

		public bool Unload ( IContext context )
		{
			return true;
		}
	}
}
