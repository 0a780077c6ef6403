/*
 * Provides the FTP upload action: it declares one required string field, Folder, lets the user
 * browse the server to fill it, and uploads the document, its index file or both into that folder.
 * SettingDefinitions declares the settings that UploadDocument later reads back by the same IDs.
 * Both methods that reach the server parse the connection settings, get the connector's session,
 * and then call FtpUtil. Any exception is logged and returned as ErrorRetryLater.
 */
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PriraTor.Connectors.Ftp.Client.Actions
{
    [ActionDescriptor("", "")]
    internal class UploadDocumentProvider : IUploadDocument
    {
        /// <summary>
        /// These IDs are used both to declare the settings and to look them up in UploadDocument,
        /// so the two uses must stay identical.
        /// </summary>
        private const String STORE_SETTING_ID = "store";
        private const String USE_TMP_EXTENSION_SETTING_ID = "UseTemporaryExtension";
        private const String FOLDER_FIELD_NAME = "Folder";
        private const String FIELD_TYPE_STRING = "String";
        /// <summary>
        /// Each option string is both a list entry shown to the user and a case label in
        /// UploadDocument, so editing its text changes which stored value matches.
        /// </summary>
        private const String STORE_OPTION_BOTH = "Document and Index File";
        private const String STORE_OPTION_DOCUMENT = "Document Only";
        private const String STORE_OPTION_INDEX = "Index File Only";
        private readonly Connector _connector;

        /// <summary>
        /// String is the only field type offered, and it is also the Folder field's type.
        /// </summary>
        private readonly String[] FIELD_TYPES = { FIELD_TYPE_STRING };

        private readonly String[] STORE_OPTIONS = { STORE_OPTION_BOTH, STORE_OPTION_DOCUMENT, STORE_OPTION_INDEX };

        public UploadDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSetDefinition upload_field_set)
        {
            upload_field_set.AvailableFieldTypes = FIELD_TYPES;
            // With arbitrary names turned off, users cannot add fields under other names beside
            // the built-in Folder field that UploadDocument looks up.
            upload_field_set.AllowArbitraryFieldNameEntry = false;
            upload_field_set.AddField(FOLDER_FIELD_NAME, "", true, FIELD_TYPES, FIELD_TYPE_STRING);

            return ActionResult.Success;
        }

        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSet current_field_set, ICustomFields custom_fields)
        {
            return ActionResult.Fail;
        }

        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSet current_field_set, String field_name, ref String field_value)
        {
            try
            {
                var parameters = Connector.ParseConnectionSettings(context, connection_settings);
                var session = _connector.GetOrCreateSession(context);

                // Browsing starts from an empty path. field_value is replaced only when the dialog
                // returns true; otherwise the method returns Fail and the value is left as it was.
                if (FtpUtil.BrowseFolders(session, parameters, "", context, null, context.OwnerWindow,
                    out String path_result))
                {
                    field_value = path_result;
                    return ActionResult.Success;
                }

                return ActionResult.Fail;
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("BrowseStaticFieldValue Ex: " + ex.Message);

                return ActionResult.ErrorRetryLater;
            }
        }

        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSet upload_field_set, String document_path, String index_file_path,
            IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                var parameters = Connector.ParseConnectionSettings(context, connection_settings);
                // If the field or setting is missing, the lookup throws, and the catch below turns
                // that into ErrorRetryLater.
                var folder = upload_field_set.Fields[FOLDER_FIELD_NAME].Value;
                var use_tmp_extension = upload_settings[USE_TMP_EXTENSION_SETTING_ID].Checked;

                var session = _connector.GetOrCreateSession(context);

                var file_paths = new List<string>();

                var store_setting = upload_settings[STORE_SETTING_ID];

                // The stored option decides the upload list, for example "Document Only" gives
                // just document_path. A value that matches no case leaves file_paths empty, so the
                // method returns Success without sending anything.
                switch (store_setting.Value)
                {
                    case STORE_OPTION_BOTH:
                        file_paths.Add(document_path);
                        file_paths.Add(index_file_path);
                        break;

                    case STORE_OPTION_DOCUMENT:
                        file_paths.Add(document_path);
                        break;

                    case STORE_OPTION_INDEX:
                        file_paths.Add(index_file_path);
                        break;
                }

                foreach (var file_path in file_paths)
                {
                    context.LogDebugMessage(LogLevel.Diagnostic, "Processing file '" + file_path + "'");

                    // When use_tmp_extension is checked, ".tmp" is passed for the transfer.
                    // Otherwise the flag tells FtpUtil not to use it.
                    var upload_result = FtpUtil.OutputFile(session, parameters, file_path, folder, use_tmp_extension, ".tmp", context,
                        context.OwnerWindow);

                    // The first result other than Success ends the loop and is returned as is.
                    // With both items selected, a failed document upload means the index file is
                    // never attempted.
                    if (upload_result != ActionResult.Success)
                    {
                        return upload_result;
                    }
                }

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("UploadDocument Ex: " + ex.Message);

                return ActionResult.ErrorRetryLater;
            }
        }

        public Boolean SettingDefinitions(IContext context, ISettings upload_settings)
        {
            // The list defaults to sending both items and uses the ReadOnly edit mode.
            upload_settings.AddListSetting(STORE_SETTING_ID, "Upload", "Select which item(s) to upload to the server", ConnectorEditModes.ReadOnly,
                STORE_OPTION_BOTH, STORE_OPTIONS);

            upload_settings.AddCheckBoxSetting(USE_TMP_EXTENSION_SETTING_ID, "Use TMP Extension During Transfer",
                "Check this to use .tmp extension when transferring the file to the FTP server");

            // Always reports that the definitions were added.
            return true;
        }
    }
}
