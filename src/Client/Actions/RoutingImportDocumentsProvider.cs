using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Ftp.Library;

namespace PriraTor.Connectors.Ftp.Client.Actions
{
    /// <summary>
    /// This class implements the actual work of the Routing Import Documents action.
    /// </summary>
    [ActionDescriptor("", "")]
    class RoutingImportDocumentsProvider : IRoutingImportDocuments
    {
        /// <summary>
        /// These keys match the ones used by the job import actions.
        /// </summary>
        private const string IMPORT_FOLDER_PROPERTY_ID = "ImportFolder";
        /// <summary>
        /// A value of 0 for this setting means there is no limit on how many files are imported in
        /// one session.
        /// </summary>
        private const string FILE_LIMIT_PROPERTY_ID = "FileCountLimit";

        // the plugin object
        private readonly Connector _connector;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connector">The plugin object</param>
        public RoutingImportDocumentsProvider(Connector connector)
        {
            // The connector is kept so that browsing and importing reuse its FTP session.
            _connector = connector;
        }

        #region IRoutingImportDocuments Members

        /// <summary>
        /// Called when PriraTor wants to define the plugin settings for the routing import documents action.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="import_documents_settings">A collection in which to store the plugin settings</param>
        /// <returns>
        /// True on successful completion; otherwise, false.
        /// </returns>
        public bool SettingDefinitions(IContext context, ISettings import_documents_settings)
        {
            // Add our custom browing event handler.
            import_documents_settings.SettingBrowsing += OnSettingBrowsing;

            // Declare the plugin settings, typical of which are as follows
            import_documents_settings.AddBrowseSetting(IMPORT_FOLDER_PROPERTY_ID,
                                                       "Folder",
                                                       "Enter the folder on the FTP server to import from.",
                                                       ConnectorBrowseButtons.None,
                                                       ConnectorEditModes.Normal);

            // The limit is checked as an integer and defaults to "0", which means unlimited, so
            // leaving it blank or unchanged imports every file.
            import_documents_settings.AddTextSetting(FILE_LIMIT_PROPERTY_ID,
                                                     "File import limit",
                                                     "Specify the maximum number of files to import per session, or leave as 0 for unlimited.",
                                                     ConnectorTextBoxValidations.Integer,
                                                     "0");

            // No form-position setting is declared, and this action's browse passes null in its
            // place.
            return true;
        }

        /// <summary>
        /// Event handler for handling setting browsing events for the routing import documents action.
        /// </summary>
        /// <param name="sender">The object that fired this event</param>
        /// <param name="e">Data associated with this event</param>        
        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            // A chosen folder is returned early. Every other path, including an exception, reaches
            // Cancel.
            try
            {
                // Implement the browsing event handlers for the settings that require them.
                if (e.CurrentSetting.Id == IMPORT_FOLDER_PROPERTY_ID)
                {
                    // Extract the connection params.
                    ConnectParameters connect_params = Connector.ParseConnectionSettings(e.Context, e.ConnectionSettings);

                    // Get our plugin object.
                    FtpSession ftp = _connector.GetOrCreateSession(e.Context);

                    // The out argument replaces this value, and browsing begins at the root, given
                    // as the empty string.
                    string new_ftp_folder = e.CurrentSetting.Value;

                    // Call our utility function that implements the browsing for the selected folder.
                    // If this succeeds, true will be returned and a new value for the folder will be returned.
                    if (FtpUtil.BrowseFolders(ftp, connect_params, "", e.Context, null,
                                              e.Context.OwnerWindow,
                                              out new_ftp_folder))
                    {
                        // browsed, so return setting value.
                        e.NewValue = new_ftp_folder;
                        // Returning here skips Cancel, so the host accepts NewValue.
                        return;
                    }
                    // else browse folder cancelled so not folder was selected.
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown but not rethrown.
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage($"OnSettingBrowsing Ex: {ex.Message}");
            }
            // This cancels for a setting other than the folder, for a cancelled browse, or after
            // an error.
            e.Cancel = true;
        }

        /// <summary>
        /// Called when PriraTor wants the plugin to import some documents. The plugin may import one or
        /// more of the files supplied in srcfiles parameter or it may create new import documents
        /// by specifying them in the returned_document_path parameter. It may or may not delete the
        /// documents specified in the srcfiles parameter once the import has succeeded. This is
        /// to allow, for example, to crack a zip file, load the supplied files into multiple documents
        /// and then delete the zip file at the end of the procedure. Ultimately it is the connectors
        /// responsibility to move/delete its source documents.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="connection_settings">The values of the plugin settings saved in the connection</param>
        /// <param name="import_documents_settings">The values of the plugin settings for this action</param>
        /// <param name="files_to_import">Contains a list of the import documents that were enumerated by this
        /// import, this may be blank if this plugin is the step that defines the import documents.</param>
        /// <param name="files_to_delete">Contains a list of the import documents that were enumerated by this
        /// import, this may be blank if this plugin is the step that defines the import documents.</param>
        /// <param name="target_folder">Specifies the target folder for this import.</param>
        /// <param name="returned_document_path">The path to the imported file (if the connector imports
        /// a file rather than being given one to import) that the connector created or referenced to the
        /// context). The origin of the file specified in this field must be the temporary import folder.
        /// The file indicated will stay on the import staging area (temporary folder passed in the context object)
        /// until the completion of the import process. If the file/s to be imported are somewhere else we strongly
        /// recommend that they be copied to this temporary folder and specified here for processing.
        /// The return value may be an empty string if the plugin did not import any files.
        /// The import folder will be deleted by PriraTor server once the import process is complete so the
        /// connector developer does not have to cleanup this folder after the import operation.
        /// Warning DO NOT SET THIS VALUE TO NULL</param>
        /// <param name="document_references">If any files are specified then PriraTor will need to know about any reference files (i.e. OCR
        /// files) that are referenced by the source file in this list. The import folder will be
        /// deleted by PriraTor server once the import process is complete so the connector developer
        /// does not have to cleanup this folder after the import operation.</param>
        /// <returns>An enumeration that represents the result of the action</returns>
        public ActionResult ImportDocuments(IContext context, ISettings connection_settings,
                                            ISettings import_documents_settings, IEnumerable<string> files_to_import,
                                            IEnumerable<string> files_to_delete, string target_folder,
                                            out string returned_document_path,
                                            IDocumentReferenceCollection document_references)
        {
            // The out value is set first, so the empty string, not null, is returned on every
            // path, including errors.
            returned_document_path = "";

            // All failures become ActionResult.ERROR.
            try
            {
                // parse the connection parameters that were stored by PriraTor when it called our connection
                // params form of the connector.
                ConnectParameters connect_params = Connector.ParseConnectionSettings(context, connection_settings);

                // location of folder on ftp server to import from.
                string ftp_folder = import_documents_settings[IMPORT_FOLDER_PROPERTY_ID].Value;
                // A value that is missing or not a number falls back to 0, which means unlimited.
                int limit = import_documents_settings[FILE_LIMIT_PROPERTY_ID].ValueAsInt32(0);

                // Both lists are flattened into strings separated by "|" for FtpUtil. NonNull is
                // applied to each list before it is joined. With no entries, the result is an
                // empty string.
                string list_of_import_files = string.Join("|", files_to_import.NonNull());
                // A file name that itself contains "|" would become indistinguishable from the
                // separator.
                string list_of_delete_files = string.Join("|", files_to_delete.NonNull());

                // Call our utility function to do that actual work.
                return FtpUtil.ImportFiles(_connector.GetOrCreateSession(context),
                                           connect_params, ftp_folder, target_folder, true,
                                           list_of_import_files,
                                           list_of_delete_files, limit, context, context.OwnerWindow);
            }
            catch (Exception ex)
            {
                // The exception is logged and a short message is shown to the user.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage($"ImportDocuments Ex: {ex.Message}");
                return ActionResult.ERROR;
            }
        }

        #endregion
    }
}
