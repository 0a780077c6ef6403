using System;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Ftp.Library;

namespace PriraTor.Connectors.Ftp.Client.Actions
{
    /// <summary>
    /// This class implements the actual work of the routing output document action.
    /// </summary>
    [ActionDescriptor("", "")]
    class RoutingOutputDocumentProvider : IRoutingOutputDocument
    {
        /// <summary>
        /// The key for the target folder setting. OutputDocument reads the value back under this
        /// same key.
        /// </summary>
        private const string TARGET_FOLDER_PROPERTY_ID = "TargetFolder";

        // the plugin object
        private readonly Connector _connector;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connector">The plugin object</param>
        public RoutingOutputDocumentProvider(Connector connector)
        {
            // The connector is kept so that every call to this action shares its FTP session.
            _connector = connector;
        }

        #region IRoutingOutputDocument Members

        /// <summary>
        /// Called when PriraTor wants to define the plugin settings for the routing output document action.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="output_settings">A collection in which to store the plugin settings</param>
        /// <returns>
        /// True on successful completion; otherwise, false.
        /// </returns>
        public bool SettingDefinitions(IContext context, ISettings output_settings)
        {
            // Add our custom browing event handler.
            output_settings.SettingBrowsing += OnSettingBrowsing;

            // Declare the plugin settings, typical of which are as follows.
            output_settings.AddBrowseSetting(TARGET_FOLDER_PROPERTY_ID,
                                             "Target Folder",
                                             "Enter the target folder on the FTP Server",
                                             ConnectorBrowseButtons.None,
                                             ConnectorEditModes.Normal);

            // The browsing handler is attached above so the folder setting can be browsed.
            return true;
        }

        /// <summary>
        /// This handles browse requests for the target folder setting. It sets NewValue when a
        /// folder is chosen and cancels in every other case, including errors.
        /// </summary>
        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            // Exceptions are caught and the browse is cancelled, so the setting keeps its value.
            try
            {
                // Implement the browsing event handlers for the settings that require them.
                if (e.CurrentSetting.Id == TARGET_FOLDER_PROPERTY_ID)
                {
                    // Extract the connection params.
                    ConnectParameters connect_params = Connector.ParseConnectionSettings(e.Context, e.ConnectionSettings);

                    // Get our plugin object.
                    FtpSession ftp = _connector.GetOrCreateSession(e.Context);

                    // The out argument overwrites this value, and browsing starts at the root
                    // given as the empty string.
                    string new_ftp_folder = e.CurrentSetting.Value;

                    // Call our utility function that implements the browsing for the selected folder.
                    // If this succeeds, true will be returned and a new value for the folder will be returned.
                    if (FtpUtil.BrowseFolders(ftp, connect_params, "", e.Context, null,
                                              e.Context.OwnerWindow, out new_ftp_folder))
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
                // The error is logged and shown to the user, then the browse is cancelled.
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage($"OnSettingBrowsing Ex: {ex.Message}");
            }
            // This is reached for other settings, for a cancelled browse, or after an error.
            e.Cancel = true;
        }

        /// <summary>
        /// Called when PriraTor wants the plugin to output the specified Document.
        /// </summary>
        /// <param name="context">An interface that allows you to interact with PriraTor</param>
        /// <param name="connection_settings">The values of the plugin settings saved in the connection</param>
        /// <param name="output_settings">The values of the plugin settings for this action</param>
        /// <param name="document_path">The path to the Document file to output. This file will automatically
        ///  be deleted by the PriraTor Server when it has finished with it so it is important to extract the
        ///  file name from this string and use that to save to the child servers output folder rather than
        ///  accessing this file and then trying to copy it to the output folder.</param>
        /// <param name="document_references">A list of any other files that are referenced by the Document file.
        /// The connector will need to export these along with the document file. If the document is a multi-page
        /// TIFF or PDF document then it may need renaming so it is a good idea to construct the output location
        ///  from the original filename. These files are not automatically deleted when the action completes so
        ///  they may need to be tidies up manually using RemoveDocument. This can typically happen if an action,
        ///  like PDFMerge is used to merge multiple documents for output before the OutputDocument is called.</param>
        /// <returns>An enumeration that represents the result of the action</returns>
        public ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings,
                                           string document_path, IDocumentReferenceCollection document_references,
                                           IDocumentInfo document_info)
        {
            // Failures are returned as ActionResult.ERROR instead of being thrown.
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

                // The folder is read as stored. FtpUtil.OutputFile works with it as given.
                string ftp_folder = output_settings[TARGET_FOLDER_PROPERTY_ID].Value;

                // Call our utility function to do that actual work.

                return FtpUtil.OutputFile(_connector.GetOrCreateSession(context), connect_params, document_path, ftp_folder, false, "", context, context.OwnerWindow);

            }
            catch (Exception ex)
            {
                // The exception is logged in full, and the user sees a short message.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage($"OutputDocument Ex: {ex.Message}");
                return ActionResult.ERROR;
            }
        }

        #endregion
    }
}
