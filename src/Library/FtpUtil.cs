/*
 * Runs the client-side FTP operations behind dialogs and actions. Each method connects the given
 * FtpSession, then browses, downloads or uploads, and maps the outcome to a bool or an
 * ActionResult. Failures log a user-facing message through the IContext. Exceptions raised inside
 * are caught, logged at Error level and reported as failure. The three transfer methods connect
 * through the private Connect, which rejects a blank server, user name or password; BrowseFolders
 * calls the session directly. Forms and progress items are created per call and disposed by using
 * blocks on every return.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using PriraTor.Connectors.Ftp.Forms;

using PriraTor_Sdk_Client = PriraTor.Connectors.Sdk.Client;
using PriraTor_Sdk_Core = PriraTor.Connectors.Sdk.Core;


namespace PriraTor.Connectors.Ftp.Library
{
    static class FtpUtil
    {
        internal static bool BrowseFolders(
            FtpSession session,
            ConnectParameters connection_parameters,
            string initial_folder,
            PriraTor_Sdk_Client.IContext context,
            PriraTor_Sdk_Client.ISetting position_setting,
            IWin32Window owner,
            out string folder_path)
        {
            // C# requires the out value before any return, so failures and exceptions leave it
            // empty.
            folder_path = "";

            try
            {
                // Calls session.Connect directly, so the blank server/user/password check in
                // Connect does not apply here, and the session's own message is shown.
                if (!session.Connect(connection_parameters, out string error_message))
                {
                    context.LogUserErrorMessage($"Connect to FTP Server failed - {error_message}");

                    return false;
                }

                using (var form = new FolderBrowse_Form())
                {
                    // Only DialogResult.OK counts as success; folder_path is whatever the form
                    // returned, and the form is disposed after the comparison.
                    return form.ShowForm(session, initial_folder, false, context, position_setting, owner, out folder_path) == DialogResult.OK;
                }
            }
            catch (Exception e)
            {
                context.LogException(PriraTor_Sdk_Core.LogLevel.Error, e);
                context.LogUserErrorMessage("BrowseFolders Ex: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reports problems as false with error_message set, rather than throwing; the one
        /// exception is a null session.
        /// </summary>
        private static bool Connect(FtpSession session, ConnectParameters connect_parameters, PriraTor_Sdk_Client.IContext context, out string error_message)
        {
            if (session == null)
            {
                // Thrown before the try, so it is not turned into an error message here; each
                // caller's catch logs it and reports failure.
                throw new ArgumentNullException(nameof(session));
            }

            error_message = "";

            try
            {
                // Only these three strings are checked; Port and ConnectTimeout pass through as
                // given. A null connect_parameters raises NullReferenceException, which the catch
                // below turns into false with its message.
                if ((string.IsNullOrEmpty(connect_parameters.Server)) || (string.IsNullOrEmpty(connect_parameters.Username)) ||
                    (string.IsNullOrEmpty(connect_parameters.Password)))
                {
                    context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Warning, "FTP connect parameters are invalid");
                    error_message = "The FTP settings have not been properly set";

                    return false;
                }

                context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Debug, $"Executing FtpSession.Connect");
                return session.Connect(connect_parameters, out error_message);
            }
            catch (Exception e)
            {
                context.LogException(PriraTor_Sdk_Core.LogLevel.Error, e);
                error_message = e.Message;

                return false;
            }
        }

        /// <summary>
        /// Lets the user pick one server file and downloads it into save_to_folder. Returns
        /// Cancelled when the dialog is not confirmed. On success, file_path holds the first local
        /// name DownloadFiles reports, or null if it reports none.
        /// </summary>
        internal static PriraTor_Sdk_Client.ActionResult SelectAndImportFile(
            FtpSession session,
            ConnectParameters connect_parameters,
            string ftp_folder,
            string save_to_folder,
            bool delete_server_file,
            PriraTor_Sdk_Client.IContext context,
            PriraTor_Sdk_Client.ISetting position_setting,
            IWin32Window owner,
            out string file_path)
        {
            file_path = "";

            try
            {
                if (!Connect(session, connect_parameters, context, out string error_message))
                {
                    context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Warning, $"Import file from FTP Server failed - {error_message}");
                    context.LogUserErrorMessage($"Import file from FTP Server failed - {error_message}");
                    return PriraTor_Sdk_Client.ActionResult.Failed;
                }

                using (var form = new FolderBrowse_Form())
                {
                    // Passes true where BrowseFolders passes false, and the path that comes back
                    // is split below as a file path.
                    if (form.ShowForm(session, ftp_folder, true, context, position_setting, owner, out string source_file_path) == DialogResult.OK)
                    {
                        //server file name

                        string server_file_name = source_file_path.Substring(source_file_path.LastIndexOf('/') + 1);
                        // Splits at the last slash: "/in/data/a.csv" gives name "a.csv" and folder
                        // "/in/data", and "/a.csv" gives folder "". A path with no slash makes
                        // this Substring throw, which the catch reports as Failed.
                        ftp_folder = source_file_path.Substring(0, source_file_path.LastIndexOf('/'));

                        // Created only once the user has confirmed a file, so cancelling shows no
                        // progress.
                        using (var progress = context.ProgressItems.CreateItem("Importing file from FTP Server ... Please wait", "", 2, 0, owner))
                        {
                            // The file name goes in the slot that ImportFiles fills with download
                            // wildcards, with an empty delete pattern and an import limit of 1.
                            if (session.DownloadFiles(ftp_folder, server_file_name, "", save_to_folder, delete_server_file, progress,1, out List<string> file_names,
                                out error_message))
                            {
                                progress.Complete("Import file from FTP server completed");
                                file_path = file_names.FirstOrDefault();
                                return PriraTor_Sdk_Client.ActionResult.Success;
                            }

                            context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Warning, $"Import file from FTP Server failed - {error_message}");
                            context.LogUserErrorMessage($"Import file from FTP Server failed - {error_message}");
                            return PriraTor_Sdk_Client.ActionResult.Failed;
                        }
                    }
                }


                return PriraTor_Sdk_Client.ActionResult.Cancelled;
            }

            catch (Exception e)
            {
                context.LogException(PriraTor_Sdk_Core.LogLevel.Error, e);
                context.LogUserErrorMessage("SelectAndImportFile Ex: " + e.Message);
                return PriraTor_Sdk_Client.ActionResult.Failed;
            }
        }
 

        /// <summary>
        /// Non-interactive counterpart of SelectAndImportFile: it shows no dialog and hands the
        /// folder, both wildcard patterns, the delete flag and import_file_limit straight to
        /// DownloadFiles. It returns only Success or Failed, never Cancelled.
        /// </summary>
        internal static PriraTor_Sdk_Client.ActionResult ImportFiles(
            FtpSession session,
            ConnectParameters connect_parameters,
            string ftp_folder,
            string save_to_folder,
            bool delete_server_file,
            string download_matching_wildcards,
            string delete_matching_wildcards,
            int import_file_limit,
            PriraTor_Sdk_Client.IContext context,
            IWin32Window owner)
        {
            try
            {
       

                // The progress item is created before connecting, so it is shown during the
                // connect and disposed on each return inside this block.
                using (var progress = context.ProgressItems.CreateItem("Importing files from FTP Server ... Please wait", "", 2, 0, owner))
                {
                    string error_message = "";

                    if (!Connect(session, connect_parameters, context, out error_message))
                    {
                        context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Warning, $"Connect to FTP Server failed - {error_message}");
                        context.LogUserErrorMessage($"Connect to FTP server failed - {error_message}");

                        return PriraTor_Sdk_Client.ActionResult.Failed;
                    }

                    if (session.DownloadFiles(ftp_folder, download_matching_wildcards, delete_matching_wildcards, save_to_folder, delete_server_file, progress, import_file_limit, out List<string> file_names,
                        out error_message))
                    {
                        progress.Complete("Import files from FTP Server completed");

                        return PriraTor_Sdk_Client.ActionResult.Success;
                    }

                    context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Warning, $"Import files from FTP Server failed - {error_message}");
                    context.LogUserErrorMessage($"Import files from FTP Server failed - {error_message}");

                    return PriraTor_Sdk_Client.ActionResult.Failed;
                }
            }
            catch (Exception e)
            {
                context.LogException(PriraTor_Sdk_Core.LogLevel.Error, e);
                context.LogUserErrorMessage("ImportFiles Ex: " + e.Message);
                return PriraTor_Sdk_Client.ActionResult.Failed;
            }

        }

        /// <summary>
        /// Uploads one local file to target_folder and feeds the session's upload progress events
        /// into a progress item while the upload runs.
        /// </summary>
        internal static PriraTor_Sdk_Client.ActionResult OutputFile(
            FtpSession session,
            ConnectParameters connect_parameters,
            string source_file,
            string target_folder,
            bool use_temporary_extension,
            string temporary_extension,
            PriraTor_Sdk_Client.IContext context,
            IWin32Window owner)
        {
            try
            {
                using (var progress = context.ProgressItems.CreateItem("Uploading file to FTP Server ... Please wait", "", 100, 0, owner))
                {
                    if (!Connect(session, connect_parameters, context, out string error_message))
                    {
                        context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Warning, $"Connect to FTP Server failed - {error_message}");
                        context.LogUserErrorMessage($"Connect to FTP Server failed - {error_message}");

                        return PriraTor_Sdk_Client.ActionResult.Failed;
                    }

                    // Passes each event's message and value unchanged to the progress item.
                    EventHandler<FtpSession.ProgressEventArgs> handler = (sender, e) => progress.Update(e.Message, e.Value);

                    session.UploadProgress += handler;

                    try
                    {
                        if (session.UploadFile(source_file, target_folder, use_temporary_extension, temporary_extension, out error_message))
                        {
                            progress.Complete("Upload file to FTP Server completed");
                            return PriraTor_Sdk_Client.ActionResult.Success;
                        }

                        context.LogDebugMessage(PriraTor_Sdk_Core.LogLevel.Warning, $"Upload file to FTP Server failed - {error_message}");
                        context.LogUserErrorMessage($"Upload file to FTP Server failed - {error_message}");
                        return PriraTor_Sdk_Client.ActionResult.Failed;
                    }
                    finally
                    {
                        // Runs before the using block disposes progress, even when UploadFile
                        // throws, so the session keeps no handler aimed at a disposed item after
                        // this method.
                        session.UploadProgress -= handler;
                    }
                }
            }
            catch (Exception e)
            {
                context.LogException(PriraTor_Sdk_Core.LogLevel.Error, e);
                context.LogUserErrorMessage("OutputFile Ex: " + e.Message);
                return PriraTor_Sdk_Client.ActionResult.Failed;
            }
        }
    }
}
