using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Ftp.Library;

namespace PriraTor.Connectors.Ftp.Client.Actions
{
    /// <summary>
    /// This class implements the actual work of the job import document action.
    /// </summary>
    [ActionDescriptor("", "")]
    class JobImportDocumentProvider : IJobImportDocument
    {
        /// <summary>
        /// These keys must match the ones used by the other import actions if the same settings are
        /// shared between them. Only the folder key and the form-position key are used in this
        /// class.
        /// </summary>
        private const string IMPORT_FOLDER_PROPERTY_ID = "ImportFolder";
        private const string FILE_LIMIT_PROPERTY_ID = "FileCountLimit";

        /// <summary>
        /// This constant is declared but never read here. This action always lets the user pick a
        /// file.
        /// </summary>
        private const string SELECT_FILE_PROPERTY_ID = "SelectFileToImport";
        /// <summary>
        /// This hidden text setting stores where the browse form was placed, so the form can reopen
        /// in the same position.
        /// </summary>
        private const string BROWSE_FORM_POSITION_ID = "FolderBrowseFormPosition";

        // the plugin object
        private readonly Connector _connector;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connector">The plugin object</param>
        public JobImportDocumentProvider(Connector connector)
        {
            // The connector is kept so the settings browser and the import share one FTP session.
            _connector = connector;
        }

        #region IJobImportDocument Members

        /// <summary>
        /// Called when PriraTor wants to define the plugin settings for the job import document action.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="import_document_settings">A collection in which to store the plugin settings</param>
        /// <returns>
        /// True on successful completion; otherwise, false.
        /// </returns>
        public bool SettingDefinitions(IContext context, ISettings import_document_settings)
        {
            // Add our custom browing event handler.
            import_document_settings.SettingBrowsing += OnImportDocumentsSettingBrowsing;

            // Declare the plugin settings, typical of which are as follows
            import_document_settings.AddBrowseSetting(IMPORT_FOLDER_PROPERTY_ID,
                                                      "Folder",
                                                      "Enter the folder on the FTP server to import from.",
                                                      ConnectorBrowseButtons.None,
                                                      ConnectorEditModes.Normal);
 
            // The position setting is registered so the browse form can save its position into it.
            // It is hidden at once because the user never edits it.
            import_document_settings.AddTextSetting(BROWSE_FORM_POSITION_ID, "Browse Form - Position", "", ConnectorTextBoxValidations.None);
            // It is hidden after it is added, because the setting must already exist before it can
            // be looked up by its key.
            import_document_settings[BROWSE_FORM_POSITION_ID].Visible = false;

            // Unlike the bulk import actions, no file limit setting is declared here, because only
            // one file is ever picked.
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
        /// <param name="import_document_settings">The values of the plugin settings for this action</param>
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
        public ActionResult ImportDocument(IContext context, ISettings connection_settings,
                                           ISettings import_document_settings,
                                           IEnumerable<string> files_to_import,
                                           IEnumerable<string> files_to_delete,
                                           string target_folder,
                                           out string returned_document_path,
                                           IDocumentReferenceCollection document_references)
        {
            // The out value is set before anything else, so an empty string, never null, is
            // returned even when an exception jumps to the catch block.
            returned_document_path = "";

            // Failures become ActionResult.ERROR. In that case returned_document_path stays empty.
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
                string ftp_folder = import_document_settings[IMPORT_FOLDER_PROPERTY_ID].Value;

                // The setting object itself is passed, not its value, so the selection form can
                // both read and store its position.
                ISetting browse_form_position_setting = import_document_settings[BROWSE_FORM_POSITION_ID];

                // Call our utility function to do that actual work.
                return FtpUtil.SelectAndImportFile(_connector.GetOrCreateSession(context),
                                                   connect_params,
                                                   ftp_folder,
                                                   target_folder,
                                                   false,
                                                   context,
                                                   browse_form_position_setting,
                                                   context.OwnerWindow, out returned_document_path);
            }
            catch (Exception ex)
            {
                // The exception is logged in full, and the user sees a short message that names
                // the method.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage($"ImportDocument Ex: {ex.Message}");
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
            // Success sets NewValue and returns. Any other path, including an exception, reaches
            // Cancel.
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

                    // This value is overwritten by the out argument. Browsing starts from the root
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
                        // Returning here skips the Cancel below, so the browsed folder is kept.
                        return;
                    }
                    // else browse folder cancelled so not folder was selected.
                }
            }
            catch (Exception ex)
            {
                // The error is logged and shown to the user, and the browse then falls through to
                // be cancelled.
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage($"OnImportDocumentsSettingBrowsing Ex: {ex.Message}");
            }
            // This cancels for any other setting, for a cancelled browse, or after an error, and
            // the setting's value stays the same.
            e.Cancel = true;
        }
    }
}
