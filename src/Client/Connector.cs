/*
 * Provides the FTP connector to the host: it registers the action providers, declares the
 * connection settings and keeps a single FtpSession that the providers share. Each provider
 * factory receives this connector, so the providers reach the same session through
 * GetOrCreateSession. That session is reused while it reports a connection, and it is disposed and
 * rebuilt when it does not. ParseConnectionSettings turns the stored settings into
 * ConnectParameters, using the same setting ids that SettingDefinitions declares. Unload releases
 * the session through CloseSession.
 */
using System;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Ftp.Client.Actions;
using PriraTor.Connectors.Ftp.Types;


namespace PriraTor.Connectors.Ftp.Client
{
	public class Connector : IConnector
	{
		/// <summary>
		/// These ids key both the definitions in SettingDefinitions and the lookups in
		/// ParseConnectionSettings, so renaming one breaks reading values saved under the old id.
		/// </summary>
		const string SERVER_PROPERTY_ID = "Server";         // Hostname of FTP server
		const string PORT_PROPERTY_ID = "Port";             // Port of FTP server
		const string USERNAME_PROPERTY_ID = "Username";
		const string PASSWORD_PROPERTY_ID = "Password";
		const string SECURITY_TYPE_PROPERTY_ID = "SecurityType";
		const string CONNECTION_TYPE_PROPERTY_ID = "ConnectionType";
		const string CONNECT_TIMEOUT_PROPERTY_ID = "ConnectTimeout";


		public string Id { get; } = "FTP";
		public string DisplayName { get; } = "FTP";
		public string Description { get; } = "FTP Connector";
		public string DocumentationPath { get; }

		/// <summary>
		/// The one session shared by every provider created in RegisterActions; null means the next
		/// GetOrCreateSession call builds a new one.
		/// </summary>
		FtpSession _currentSession = null;


		/// <summary>
		/// Each factory passes this connector into its provider, so every provider works through
		/// the same _currentSession.
		/// </summary>
		public void RegisterActions(IContext context, IConnectorActions actions)
		{
			// Register the action providers
			actions.RegsiterType<Sdk.Client.Actions.IJobImportDocument, Client.Actions.JobImportDocumentProvider>(() => { return new Client.Actions.JobImportDocumentProvider(this); });
			actions.RegsiterType<Sdk.Client.Actions.IJobImportDocuments, Client.Actions.JobImportDocumentsProvider>(() => { return new Client.Actions.JobImportDocumentsProvider(this); });
			actions.RegsiterType<Sdk.Client.Actions.IJobOutputDocument, Client.Actions.JobOutputDocumentProvider>(() => { return new Client.Actions.JobOutputDocumentProvider(this); });

			actions.RegsiterType<Sdk.Client.Actions.IRoutingImportDocuments, Client.Actions.RoutingImportDocumentsProvider>(() => { return new Client.Actions.RoutingImportDocumentsProvider(this); });
			actions.RegsiterType<Sdk.Client.Actions.IRoutingOutputDocument, Client.Actions.RoutingOutputDocumentProvider>(() => { return new Client.Actions.RoutingOutputDocumentProvider(this); });

			actions.RegsiterType<Sdk.Client.Actions.IUploadDocument, Client.Actions.UploadDocumentProvider>(() => { return new Client.Actions.UploadDocumentProvider(this); });
		}


		/// <summary>
		/// The defaults shown here ("21", "30", no security, passive) match the fallbacks in
		/// ParseConnectionSettings and the converters' names.
		/// </summary>
		public bool SettingDefinitions(IContext context, ISettings connection_settings)
		{
			// Hostname of FTP server
			connection_settings.AddTextSetting(SERVER_PROPERTY_ID, SERVER_PROPERTY_ID, "Enter the FTP server hostname or IP address.", ConnectorTextBoxValidations.None, "");
			connection_settings.AddTextSetting(PORT_PROPERTY_ID, PORT_PROPERTY_ID, "Enter the FTP server's port (usually 21).", ConnectorTextBoxValidations.Numeric, "21");
			connection_settings.AddTextSetting(USERNAME_PROPERTY_ID, USERNAME_PROPERTY_ID, "Enter the FTP username.", ConnectorTextBoxValidations.None, "");
			connection_settings.AddPasswordSetting(PASSWORD_PROPERTY_ID, PASSWORD_PROPERTY_ID, "Enter the FTP user password.");
			connection_settings.AddListSetting(SECURITY_TYPE_PROPERTY_ID, "Security Type", "Select the security type to use when connecting to the FTP Server, default is None.", ConnectorEditModes.ReadOnly, SecurityTypesConverter.ToName(SecurityTypes.NoSecurity), SecurityTypesConverter.GetNames(), "");
			connection_settings.AddListSetting(CONNECTION_TYPE_PROPERTY_ID, "Connection Type", "The connection type the FTP server supports.", ConnectorEditModes.ReadOnly, ConnectionTypesConverter.ToName(ConnectionTypes.Passive), ConnectionTypesConverter.GetNames());
			connection_settings.AddTextSetting(CONNECT_TIMEOUT_PROPERTY_ID, "Connect Timeout", "Enter the maximum time in seconds that will be allowed to establish the connection, default is 30.", ConnectorTextBoxValidations.Numeric, "30");

			return true;
		}


		/// <summary>
		/// Static, so it reads only the settings and the context. The server and port are taken as
		/// stored. The username and password go through placeholder replacement, and only the
		/// password also resolves secure placeholders.
		/// </summary>
		internal static ConnectParameters ParseConnectionSettings(IContext context, ISettings connection_settings)
		{
			return new ConnectParameters()
			{
				Server = connection_settings[SERVER_PROPERTY_ID].Value,
				Port = connection_settings[PORT_PROPERTY_ID].ValueAsInt32(21),
				Username = context.ReplacePlaceholders(connection_settings[USERNAME_PROPERTY_ID].Value),
				Password = context.ReplacePlaceholders(connection_settings[PASSWORD_PROPERTY_ID].Value, new ReplacePlaceholderOptions() { IncludeSecurePlaceholders = true }),
				SecurityType = SecurityTypesConverter.FromName(connection_settings[SECURITY_TYPE_PROPERTY_ID].Value),
				ConnectionType = ConnectionTypesConverter.FromName(connection_settings[CONNECTION_TYPE_PROPERTY_ID].Value),
				ConnectTimeout = connection_settings[CONNECT_TIMEOUT_PROPERTY_ID].ValueAsInt32(30)
			};
		}


		/// <summary>
		/// The session's logger is switched to the caller's context before the connection check, so
		/// messages go to the current caller. A session that is not connected is disposed and
		/// replaced. The new session is only constructed here; this method does not connect it.
		/// </summary>
		internal FtpSession GetOrCreateSession(IContext context)
		{
			// Ensure a valid instance of the session
			try
			{
				if (_currentSession != null)
				{
					_currentSession.Logger = context;

					if (!_currentSession.IsConnected())
					{
						_currentSession.Dispose();
						_currentSession = null;
					}
				}

			}
			catch (Exception ex)
			{
				// A failure while checking or disposing only logs a warning; the caller still gets
				// a session.
				context.LogException(LogLevel.Warning, ex, false);

				// If the check or the dispose throws, the old session is closed (errors logged) and
				// a fresh one is built below.
				CloseSession(context);
			}

			if (_currentSession == null)
			{
				_currentSession = new FtpSession(context);
			}

			return _currentSession;
		}


		/// <summary>
		/// Shared by the recovery path in GetOrCreateSession and by Unload.
		/// </summary>
		void CloseSession(IContext context)
		{
			try
			{
				// Close the FTP session
				if (_currentSession != null)
				{
					_currentSession.Logger = context;
					_currentSession.Dispose();
				}
			}
			catch (Exception ex)
			{
				context.LogException(LogLevel.Warning, ex, false);
			}
			finally
			{
				// Clearing the field in finally means a dispose that throws still forces a fresh
				// session on the next GetOrCreateSession.
				_currentSession = null;
			}
		}


		public ActionResult Heartbeat(IContext context)
		{
			// The connector's session will go stale (after server timeouts etc).
			// To prevent unnecessary overhead the connection will be re-established when required
			return ActionResult.Success;
		}


		public ActionResult Load(IContext context)
		{
			return ActionResult.Success;
		}


		public ActionResult Unload(IContext context)
		{
			// Close the session when the connector unloads
			CloseSession(context);

			return ActionResult.Success;
		}
	}
}
