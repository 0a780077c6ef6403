/*
 * Defines an upload action that sends the document, its index file, or both to one server folder.
 * SettingDefinitions registers the store choice and the temporary-extension check box, and
 * GetBuiltinUploadFieldsAsync adds the Folder field. UploadDocumentAsync reads these three values
 * back, builds the list of local files, connects through the connector, and uploads the files one
 * at a time over a single session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Ftp.Service.Actions
{
    [ActionDescriptor("UploadDocument", "Upload Document", Description = "Upload document and/or index file to server.")]
    class UploadDocumentProvider : IUpload
    {
        private const string STORE_OPTION_BOTH = "Document and Index File";
        private const string STORE_OPTION_DOCUMENT = "Document Only";
        private const string STORE_OPTION_INDEX = "Index File Only";
        /// <summary>
        /// These display strings double as the stored values that UploadDocumentAsync switches on,
        /// so changing one stops saved values from matching its case.
        /// </summary>
        private readonly string[] STORE_OPTIONS = { STORE_OPTION_BOTH, STORE_OPTION_DOCUMENT, STORE_OPTION_INDEX };

        private const string STORE_SETTING_ID = "store";
        private const string USE_TMP_EXTENSION_SETTING_ID = "UseTemporaryExtension";

        private const string FOLDER_FIELD_NAME = "Folder";
        private const string FIELD_TYPE_STRING = "String";
        /// <summary>
        /// String is the only type offered for the Folder field.
        /// </summary>
        private readonly string[] FIELD_TYPES = { FIELD_TYPE_STRING };

        private readonly Connector _connector;

        public UploadDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            // Defaults to uploading both files; the order of STORE_OPTIONS sets the list order.
            upload_settings.AddListSetting(STORE_SETTING_ID, "Upload", "Select which item(s) to upload to the server", STORE_OPTION_BOTH, STORE_OPTIONS);
            upload_settings.AddCheckBoxSetting(USE_TMP_EXTENSION_SETTING_ID,
                "Use TMP Extension During Transfer",
                "Check this to use .tmp extension when transferring the file to the FTP server",
                "true",
                "false",
                false);

            return true;
        }

        public async Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSetDefinition upload_field_set, CancellationToken cancellation_token)
        {
            // Its value is read back unchanged as the target server folder in UploadDocumentAsync.
            upload_field_set.AddField(FOLDER_FIELD_NAME, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Static);

            return new ActionResult(StatusCodes.StatusCode_Success);
        }

        public async Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token)
        {
            // Intentionally left blank
            return new ActionResult(StatusCodes.StatusCode_Success)
            {
                //success - no change to fields
            };
        }

        public async Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token)
        {
            try
            {
                string ftp_folder = upload_field_set.Fields[FOLDER_FIELD_NAME].Value;

                bool use_temporary_extension = upload_settings[USE_TMP_EXTENSION_SETTING_ID].Checked;

                var files_to_upload = new List<string>();

                // A value that matches none of the options leaves the list empty; the session is
                // still opened and the method returns Success with nothing uploaded.
                switch (upload_settings[STORE_SETTING_ID].Value)
                {
                    case STORE_OPTION_BOTH:
                        // The document is added before the index file, so the index is sent only
                        // after the document upload succeeded.
                        files_to_upload.Add(document_path);
                        files_to_upload.Add(index_file_path);
                        break;

                    case STORE_OPTION_DOCUMENT:
                        files_to_upload.Add(document_path);
                        break;

                    case STORE_OPTION_INDEX:
                        files_to_upload.Add(index_file_path);
                        break;
                }

                // A connection failure gives StatusCode_Error; missing files and failed uploads
                // below give StatusCode_Failure.
                if (!_connector.CreateAndConnectSession(context, connection_settings, out FtpSession session, out string error_message))
                {
                    return new ActionResult(StatusCodes.StatusCode_Error, error_message);  //e.g. not authenticated
                }

                using (session)
                {
                    // Stops at the first missing or failed file; files already uploaded are not
                    // removed here.
                    foreach (string path in files_to_upload)
                    {
                        // Each file is checked only after connecting, so with both chosen a
                        // missing index file is found after the document has already been
                        // uploaded.
                        if (!System.IO.File.Exists(path))
                        {
                            context.LogDebugMessage(LogLevel.Warning, $"Upload file '{path}' does not exist");

                            return new ActionResult(StatusCodes.StatusCode_Failure, $"Upload file '{path}' does not exist");
                        }

                        context.LogDebugMessage(LogLevel.Trace, $"Processing file '{path}'");

                        // When the check box is on, ".tmp" is passed as the temporary extension;
                        // the same session serves every file in the list.
                        if (!session.UploadFile(path, ftp_folder, use_temporary_extension, ".tmp", out error_message))
                        {
                            return new ActionResult(StatusCodes.StatusCode_Failure, error_message);
                        }
                    }
                }

                return new ActionResult(StatusCodes.StatusCode_Success);
            }
            catch (Exception e)
            {
                context.LogException(LogLevel.Error, e);
                return new ActionResult(StatusCodes.StatusCode_Failure, e.Message);
            }
        }
    }
}
