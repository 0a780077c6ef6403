using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using System.Collections.Generic;
using System;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Ftp.Library;

namespace PriraTor.Connectors.Ftp.Client.Actions
{
    /// <summary>
    /// This class implements the actual work of the job import documents action.
    /// </summary>
    [ActionDescriptor("", "")]
    class JobImportDocumentsProvider : IJobImportDocuments
    {
        /// <summary>
        /// These keys are shared with the other import actions that use the same names.
        /// </summary>
        private const string IMPORT_FOLDER_PROPERTY_ID = "ImportFolder";
        /// <summary>
        /// A file limit of 0 means there is no limit.
        /// </summary>
        private const string FILE_LIMIT_PROPERTY_ID = "FileCountLimit";
 
        /// <summary>
        /// When this checkbox is ticked, the user picks one file and the file limit is ignored.
        /// </summary>
        private const string SELECT_FILE_PROPERTY_ID = "SelectFileToImport";
        /// <summary>
        /// This hidden setting stores where the browse and selection forms were placed.
        /// </summary>
        private const string BROWSE_FORM_POSITION_ID = "FolderBrowseFormPosition";
        
        // the plugin object
        private readonly Connector _connector;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connector">The plugin object</param>
        public JobImportDocumentsProvider(Connector connector)
        {
            // The connector is kept so that every call to this action shares its FTP session.
            _connector = connector;
        }

        #region IJobImportDocuments Members

        /// <summary>
        /// Called when PriraTor wants to define the plugin settings for the job import documents action.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="import_documents_settings">A collection in which to store the plugin settings</param>
        /// <returns>
        /// True on successful completion; otherwise, false.
        /// </returns>
        public bool SettingDefinitions(IContext context, ISettings import_documents_settings)
        {
            // Add our custom browing event handler.
            import_documents_settings.SettingBrowsing += OnImportDocumentsSettingBrowsing;

            // Declare the plugin settings, typical of which are as follows
            import_documents_settings.AddBrowseSetting(IMPORT_FOLDER_PROPERTY_ID,
                                                       "Folder",
                                                       "Enter the folder on the FTP server to import from.",
                                                       ConnectorBrowseButtons.None,
                                                       ConnectorEditModes.Normal);

            // The limit defaults to "0", which means unlimited, and it only applies when the
            // checkbox below is not ticked.
            import_documents_settings.AddTextSetting(FILE_LIMIT_PROPERTY_ID,
                                                     "File import limit",
                                                     "Specify the maximum number of files to import per session, or leave as 0 for unlimited.",
                                                     ConnectorTextBoxValidations.Integer,
                                                     "0");
 
            // The checkbox is unchecked by default, so a new action does a bulk import unless it
            // is changed.
            import_documents_settings.AddCheckBoxSetting(SELECT_FILE_PROPERTY_ID,
                                                         "Select file to download",
                                                         "Check this to prompt the user for the file to download from the specified folder",
                                                         "true",
                                                         "false",
                                                         false);
 
            // The form position is stored in a setting that the user cannot see.
            import_documents_settings.AddTextSetting(BROWSE_FORM_POSITION_ID, "Browse Form - Position", "", ConnectorTextBoxValidations.None);
            // It is hidden after being added, because it has to exist before it can be looked up.
            import_documents_settings[BROWSE_FORM_POSITION_ID].Visible = false;

            // All four settings are now declared. ImportDocuments reads each one of them.
            return true;
        }

        /// <summary>
        /// Called when PriraTor wants the plugin to import a document. The plugin can either
        /// create a new file in the import document temporary location (which is specified
        /// by the context) or it can import one of the files that PriraTor supplies in the
        /// files_to_import parameter. It can also delete some or all of the source files
        /// that were imported. 
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="connection_settings">The values of the plugin settings saved in the connection</param>
        /// <param name="import_documents_settings">The values of the plugin settings for this action</param>
        /// <param name="files_to_import">Contains a list of the import documents that were enumerated by this
        /// import, this may be blank if this plugin is the step that defines the import documents.</param>
        /// <param name="files_to_delete">Contains a list of the import documents that were enumerated by this
        /// import, this may be blank if this plugin is the step that defines the import documents.</param>
        /// <param name="target_folder">Specifies the target folder for import of this batch. The connector should attempt to
        /// import the new document to this location.</param>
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
                                            ISettings import_documents_settings,
                                            IEnumerable<string> files_to_import,
                                            IEnumerable<string> files_to_delete,
                                            string target_folder,
                                            out string returned_document_path,
                                            IDocumentReferenceCollection document_references)
        {
            // This is set first so that a non-null empty string is returned even when an error
            // occurs. The bulk ImportFiles path never assigns it.
            returned_document_path = "";

            // Failures become ActionResult.ERROR.
            try
            {
                //
                // The following code would be typical of any plugin that needed to import a document, not
                // necessarily just the job import document plugin. It illustrates a quite useful piece of
                // calling protocol, whereby the main body of the plugin's work is relegated to a utility function.
                // This is passed the PriraTor context ('this' object), the logger, and any other data the utility
                // functions needs to do its work. This makes it easy to create a utility function that can be
                // called from  more than one plugin because it doesn't rely on state; it is self sufficient
                // provided the data it has been passed gives it everything it needs.

                // parse the connection parameters that were stored by PriraTor when it called our connection
                // params form of the connector.
                ConnectParameters connect_params = Connector.ParseConnectionSettings(context, connection_settings);

                // location of folder on ftp server to import from.
                string ftp_folder = import_documents_settings[IMPORT_FOLDER_PROPERTY_ID].Value;
                // A limit that is missing or not a number falls back to 0, which means unlimited.
                int limit = import_documents_settings[FILE_LIMIT_PROPERTY_ID].ValueAsInt32(0);
 
                // These lists are built even in select mode, where they go unused. NonNull is
                // applied to each list before it is joined, and an empty list gives an empty
                // string.
                string list_of_import_files = string.Join("|", files_to_import.NonNull());
                // A file name that contains "|" would be split wrongly by whatever parses these
                // lists.
                string list_of_delete_files = string.Join("|", files_to_delete.NonNull());

                // One session is used for both branches below.
                FtpSession ftp = _connector.GetOrCreateSession(context);

                // When this is checked, the user picks one file and the limit and the file lists
                // are not used.
                if (import_documents_settings[SELECT_FILE_PROPERTY_ID].Checked) // Select file to download
                {
                    // The setting is passed so the selection form can restore its position and
                    // save it again.
                    ISetting browse_form_position_setting = import_documents_settings[BROWSE_FORM_POSITION_ID];

                    return FtpUtil.SelectAndImportFile(ftp,
                                                       connect_params, ftp_folder,
                                                       target_folder, true,
                                                       context, browse_form_position_setting,
                                                       context.OwnerWindow, out returned_document_path);
                }
                else 
                {
                    // Call our utility function to do that actual work.
                    return FtpUtil.ImportFiles(ftp,
                                               connect_params, ftp_folder, target_folder, true,
                                               list_of_import_files,
                                               list_of_delete_files, limit, context, context.OwnerWindow);
                }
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

        /// <summary>
        /// Event handler for handling setting browsing events for the job import documents action.
        /// </summary>
        /// <param name="sender">The object that fired this event</param>
        /// <param name="e">Data associated with this event</param>
        private void OnImportDocumentsSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            // Success sets NewValue and returns. Every other path reaches Cancel.
            try
            {
                // Implement the browsing event handlers for the settings that require them.
                if (e.CurrentSetting.Id == IMPORT_FOLDER_PROPERTY_ID)
                {
                    // Extract the connection params.
                    ConnectParameters connect_params = Connector.ParseConnectionSettings(e.Context, e.ConnectionSettings);

                    // extract the position setting of the browse folder form.
                    ISetting browse_form_position_setting = e.ActionSettings[BROWSE_FORM_POSITION_ID];

                    // Get our plugin object.
                    FtpSession ftp = _connector.GetOrCreateSession(e.Context);

                    // The out argument overwrites this value, and browsing starts at the root
                    // given as the empty string.
                    string new_ftp_folder = e.CurrentSetting.Value;

                    // Call our utility function that implements the browsing for the selected folder.
                    // If this succeeds, true will be returned and a new value for the folder will be returned.
                    if (FtpUtil.BrowseFolders(ftp, connect_params, "", e.Context, browse_form_position_setting, 
                                              e.Context.OwnerWindow,
                                              out new_ftp_folder))
                    {
                        // browsed, so return setting value.
                        e.NewValue = new_ftp_folder;
                        // Returning here skips Cancel, which keeps the chosen folder.
                        return;
                    }
                    // else browse folder cancelled so not folder was selected.
                }
            }
            catch (Exception ex)
            {
                // The error is logged and shown, then the browse is cancelled.
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage($"OnImportDocumentsSettingBrowsing Ex: {ex.Message}");
            }
            // This cancels for other settings, for a cancelled browse, or after an error, and the
            // old value is kept.
            e.Cancel = true;
        }
    }
}
