using System;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Ftp.Library;

namespace PriraTor.Connectors.Ftp.Client.Actions
{
    /// <summary>
    /// This class implements the actual work of the job output document action.
    /// </summary>
    [ActionDescriptor("", "")]
    class JobOutputDocumentProvider : IJobOutputDocument
    {
        /// <summary>
        /// The key under which the target folder is stored in the action settings. Both
        /// SettingDefinitions and OutputDocument use it, so changing it leaves folders saved under
        /// the old key unread.
        /// </summary>
        private const string TARGET_FOLDER_PARAM_ID = "TargetFolder";

        // the plugin object, used for browsing folders
        private readonly Connector _connector;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connector">The plugin object</param>
        public JobOutputDocumentProvider(Connector connector)
        {
            // The connector is kept so that every call to this action shares its FTP session
            // through GetOrCreateSession rather than opening a new one.
            _connector = connector;
        }

        #region IJobOutputDocument Members

        /// <summary>
        /// Called when PriraTor wants to define the plugin settings for the job output document action.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="output_settings">A collection in which to store the plugin settings</param>
        /// <returns>
        /// True on successful completion; otherwise, false.
        /// </returns>
        public bool SettingDefinitions(IContext context, ISettings output_settings)
        {
            // Add our custom browing event handler.
            output_settings.SettingBrowsing += OnOutputDocumentSettingBrowsing;

            // Declare the plugin settings, typical of which are as follows
            output_settings.AddBrowseSetting(TARGET_FOLDER_PARAM_ID,
                                             "Folder",
                                             "Enter the target folder on the FTP server.",
                                             ConnectorBrowseButtons.None,
                                             ConnectorEditModes.Normal);

            // The browsing handler and the folder setting are registered together here. Without
            // the handler, the browse request for the folder setting would have nothing to serve
            // it.
            return true;
        }

        /// <summary>
        /// Called when PriraTor wants the plugin to output the specified Document.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="connection_settings">The values of the plugin settings saved in the connection</param>
        /// <param name="output_settings">The values of the plugin settings for this action</param>
        /// <param name="document_path">The path to the Document file to output. This file will automatically
        /// be deleted by the PriraTor Server when it has finished with it so it is important to extract the
        /// file name from this string and use that to save to the child servers output folder rather than
        /// accessing this file and then trying to copy it to the output folder.</param>
        /// <param name="document_references">A list of any other files that are referenced by the Document file.
        /// The connector will need to export these along with the document file. If the document is a multi-page
        /// TIFF or PDF document then it may need renaming so it is a good idea to construct the output location
        /// from the original filename. These files are not automatically deleted when the action completes so
        /// they may need to be tidies up manually using RemoveDocument. This can typically happen if an action,
        /// like PDFMerge is used to merge multiple documents for output before the OutputDocument is called.</param>
        /// <returns>An enumeration that represents the result of the action</returns>
        public ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings, string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            // Every exception is caught and turned into ActionResult.ERROR, so a failed upload is
            // reported to the workflow instead of escaping into the host.
            try
            {
                //
                // The following code would be typical of any plugin that needed to output a document, not necessarily
                // just the job output document plugin. It illustrates a quite useful piece of calling protocol,
                // whereby the main body of the plugin's work is relegated to a utility function. This is passed the
                // PriraTor context ('this' object), the message logger, and any other data the utility functions needs
                // to do its work. This makes it easy to create a utility function that can be called from
                // more than one plugin because it doesn't rely on state; it is self sufficient provided the data
                // it has been passed gives it everything it needs.

                // parse the connection parameters that were stored by PriraTor when it called our connection
                // params form.
                ConnectParameters connect_params = Connector.ParseConnectionSettings(context, connection_settings);

                // The folder is read exactly as the user typed or browsed it. Checking and
                // building the remote path are left to FtpUtil.OutputFile.
                string folder = output_settings[TARGET_FOLDER_PARAM_ID].Value;

                // Get our plugin object.
                FtpSession ftp = _connector.GetOrCreateSession(context);

                // Log which file is being output.  This production is still NOT output.  That is handled by
                // the FtpUtil class.
                context.LogDebugMessage(LogLevel.Workflow, $"Uploading file '{document_path}'");

                // Call our utility function to do that actual work.
                return FtpUtil.OutputFile(ftp, connect_params, document_path, folder, false, "", context, context.OwnerWindow);

            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the user sees only its message with
                // the method name in front of it.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage($"OutputDocument Ex: {ex.Message}");
                return ActionResult.ERROR;
            }

        }

        #endregion

        /// <summary>
        /// Event handler for handling setting browsing events for the job output document action.
        /// </summary>
        /// <param name="sender">The object that fired this event</param>
        /// <param name="e">Data associated with this event</param>
        private void OnOutputDocumentSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            // The handler always either sets NewValue and returns, or falls through to Cancel. A
            // thrown exception also ends up cancelling, so the setting keeps its previous value.
            try
            {
                // Implement the browsing event handlers for the settings that require them.
                if (e.CurrentSetting.Id == TARGET_FOLDER_PARAM_ID)
                {
                    // extract the connection params
                    ConnectParameters connect_params = Connector.ParseConnectionSettings(e.Context, e.ConnectionSettings);

                    // Get our plugin object.
                    FtpSession ftp = _connector.GetOrCreateSession(e.Context);

                    // This initial value is only a placeholder, because the out argument
                    // overwrites it. Browsing also starts from the root passed as the empty
                    // string, not from the current value.
                    string new_ftp_folder = e.CurrentSetting.Value;

                    // Call our utility function that implements the browsing for the selected folder.
                    // If this succeeds, true will be returned and a new value for the folder will be returned.
                    if (FtpUtil.BrowseFolders(ftp, connect_params, "", e.Context,
                                              null, e.Context.OwnerWindow,
                                              out new_ftp_folder))
                    {
                        // folder has been set.
                        e.NewValue = new_ftp_folder;
                        // Returning early skips the Cancel below, and that is what makes the host
                        // accept NewValue.
                        return;
                    }
                    // else browse folder cancelled so not folder was selected.
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown, but they do not propagate. The browse is then
                // cancelled below.
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage($"OnOutputDocumentSettingBrowsing Ex: {ex.Message}");
            }

            // This is reached when the setting is not the folder, when the user cancelled the
            // browse, or when an exception occurred. In each case the host keeps the old value.
            e.Cancel = true;
        }

    }
}
