/*
 * Lets a user browse an FTP server and pick files, folders or both, depending on the Browse Type
 * setting. Each GetNodeAsync or GetChildrenAsync call opens its own session through the connector.
 * It then resolves the starting path with GetRootPath, asks the session for one entry or a folder
 * listing, and turns each entry into a BrowseNode via ConvertToBrowseNode. Node ids are the
 * entries' paths, so an id handed back on a later call is used directly as the path to look up. A
 * failed connection comes back as AuthorisationRequired, and thrown exceptions are logged and
 * returned as Failure.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Ftp.Service;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Browse;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Ftp.Service.Actions
{
	[ActionDescriptor ( "FileAndFolder", "Browse Files and Folders", Description = "Browse for files and/or folders." )]
	internal class FileAndFolderBrowseProvider : IBrowse
	{
		private const string BROWSE_TYPE = "BrowseType";
		private const string ROOT_PATH = "RootPath";
		private const string FILES = "Files";
		private const string FOLDERS = "Folders";
		private const string FILES_AND_FOLDERS = "Files and Folders";

		private readonly Connector _connector;

		/// <summary>
		/// The order here is the order of choices in the Browse Type list. The values must match
		/// the switch cases in both browse methods exactly, since a string switch compares
		/// case-sensitively.
		/// </summary>
		private readonly string[] BROWSE_TYPES = { FILES, FILES_AND_FOLDERS, FOLDERS };

		public FileAndFolderBrowseProvider ( Connector connector )
		{
			_connector = connector;
		}

		public bool SettingDefinitions ( IContext context, ISettings browse_settings )
		{
			// Folders is the default, so unless the setting is changed only folders are listed and
			// selectable.
			browse_settings.AddListSetting ( BROWSE_TYPE, "Browse Type", "Select the type of objects to browse", FOLDERS, BROWSE_TYPES );
			browse_settings.AddTextSetting ( ROOT_PATH,   "Start At Path", "Enter the folder path to start browsing at", TextBoxValidations.None, "" );

			return true;
		}

		/// <summary>
		/// A non-empty node id always wins. Otherwise the Start At Path setting is used, and when
		/// that is empty too the session is given an empty path. For example, node id "" with Start
		/// At Path "/in" yields "/in", while node id "/in/a" yields "/in/a" whatever the setting
		/// says.
		/// </summary>
		private static string GetRootPath ( IContext context, ISettings browse_settings, string root_path )
		{
			if ( string.IsNullOrEmpty ( root_path ) )
			{
				if ( !string.IsNullOrEmpty ( browse_settings[ROOT_PATH].Value ) )
				{
					context.LogDebugMessage ( LogLevel.Verbose, "Using browse Start At Path value as root path" );

					root_path = browse_settings[ROOT_PATH].Value;
				}
				else
				{
					context.LogDebugMessage ( LogLevel.Verbose, "Using users root path" );

					root_path = "";
				}
			}

			return root_path;
		}

		public async Task<GetNodeResult> GetNodeAsync ( IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token )
		{
			try
			{
				// The session is opened per call and disposed by the using block below, so nothing
				// is kept between browse requests. On failure the connector has already disposed
				// it, and error holds the reason.
				if ( !_connector.CreateAndConnectSession ( context, connection_settings, out var session, out var error ) )
				{
					return new GetNodeResult ( StatusCodes.AuthorisationRequired, error );
				}
				else
				{
					using ( session )
					{
						var root_path  = GetRootPath ( context, browse_settings, node_id );
						var browseType = browse_settings[BROWSE_TYPE].Value;
						// The three cases differ only in which nodes may be selected: Files marks
						// only non-directories selectable, Folders only directories, and Files and
						// Folders everything. For example, with Files and a root path that names a
						// directory, the node comes back with CanSelect false but HasChildren
						// true, so the user can still expand it.
						switch ( browseType )
						{
							case FILES:
								var file_node = session.GetFolderOrFile ( root_path );
								var file_browse_node = ConvertToBrowseNode ( file_node, !file_node.IsDirectory );
								return new GetNodeResult ( StatusCodes.Success, file_browse_node );
							case FOLDERS:
								var folder_node = session.GetFolderOrFile ( root_path );
								var folder_browse_node = ConvertToBrowseNode ( folder_node, folder_node.IsDirectory );
								return new GetNodeResult ( StatusCodes.Success, folder_browse_node );
							case FILES_AND_FOLDERS:
								var file_or_folder_node = session.GetFolderOrFile ( root_path );
								var file_or_folder_browse_node = ConvertToBrowseNode ( file_or_folder_node, true );
								return new GetNodeResult ( StatusCodes.Success, file_or_folder_browse_node );
							default:
								// Null and empty browse types get their own message. Any other
								// unmatched value, including one that differs only in case, is
								// reported as unsupported.
								if( string.IsNullOrEmpty(browseType) )
								{
									context.LogDebugMessage ( LogLevel.Warning, "Browse type must not be blank" );
									return new GetNodeResult ( StatusCodes.Failure, "Browse type must not be blank" );
								}
								context.LogDebugMessage ( LogLevel.Warning, "Browse type '" + browseType + "' is not supported" );
								return new GetNodeResult ( StatusCodes.Failure, "Browse type '" + browseType + "' is not supported" );
						}
					}
				}
			}
			catch ( Exception exception )
			{
				context.LogException ( LogLevel.Error, exception , false);

				return new GetNodeResult ( StatusCodes.Failure, exception.Message );
			}
		}

		public async Task<GetChildrenResult> GetChildrenAsync ( IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token )
		{
			try
			{
				if ( !_connector.CreateAndConnectSession ( context, connection_settings, out var session, out var error ) )
				{
					return new GetChildrenResult ( StatusCodes.AuthorisationRequired, error );
				}
				else
				{
					using ( session )
					{
						var root_path  = GetRootPath ( context, browse_settings, node_id );
						var browseType = browse_settings[BROWSE_TYPE].Value;
						switch ( browseType )
						{
							case FILES:
								// Directories stay in the Files listing, unselectable, so the user
								// can still navigate into them.
								var file_children = session.GetFolderChildren ( root_path ).Select ( node => ConvertToBrowseNode ( node, !node.IsDirectory ) );
								return new GetChildrenResult ( StatusCodes.Success, file_children );
							case FOLDERS:
								// Folders mode drops every non-directory entry before conversion.
								var folder_children = session.GetFolderChildren ( root_path ).Where ( node => node.IsDirectory ).Select ( node => ConvertToBrowseNode ( node, true ) );
								return new GetChildrenResult ( StatusCodes.Success, folder_children );
							case FILES_AND_FOLDERS:
								var file_folder_children = session.GetFolderChildren ( root_path ).Select ( node => ConvertToBrowseNode ( node, true ) );
								return new GetChildrenResult ( StatusCodes.Success, file_folder_children );
							default:
								if( string.IsNullOrEmpty(browseType) )
								{
									context.LogDebugMessage ( LogLevel.Warning, "Browse type must not be blank" );
									return new GetChildrenResult ( StatusCodes.Failure, "Browse type must not be blank" );
								}
								context.LogDebugMessage ( LogLevel.Warning, "Browse type '" + browseType + "' is not supported" );
								return new GetChildrenResult ( StatusCodes.Failure, "Browse type '" + browseType + "' is not supported" );
						}
					}
				}
			}
			catch ( Exception exception )
			{
				context.LogException ( LogLevel.Error, exception , false);

				return new GetChildrenResult ( StatusCodes.Failure, exception.Message );
			}
		}

		/// <summary>
		/// HasChildren is copied from IsContainer rather than taken from an actual listing, so an
		/// empty directory still shows as expandable.
		/// </summary>
		private static BrowseNode ConvertToBrowseNode ( FtpNode node_info, bool can_select )
		{
			var node = new BrowseNode
			{
				Id          = node_info.Path,
				Name        = node_info.Name,
				IsContainer = node_info.IsDirectory,
			};

			node.HasChildren = node.IsContainer;

			node.CanSelect = can_select;

			return node;
		}
	}
}
