/*
 * Serves a download request by copying a server file into a temporary local file and returning
 * that file as the content stream. node_id is taken as the full server path. The session comes
 * from the connector and is disposed when the method leaves, while the stream outlives it and
 * passes to the caller. The temporary file is opened with DeleteOnClose, so it disappears once
 * whoever holds the stream disposes it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Ftp.Service.Actions
{
    [ActionDescriptor("File", "Download File", Description = "Download a file.")]
    class FileDownloadProvider : IDownload
    {
        private readonly Connector _connector;

        public FileDownloadProvider(Connector connector)
        {
            _connector = connector;
        }

        /// <summary>
        /// No download settings are defined; returning true reports that definition succeeded.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings download_settings)
        {
            //no settings 

            return true;
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and hands back an already completed task.
        /// </summary>
        public async Task<Download.GetContentStreamResult> GetContentStreamAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings download_settings, string node_id, CancellationToken cancellation_token)
        {
            try
            {
                //connect

                if (!_connector.CreateAndConnectSession(context, connection_settings, out FtpSession session, out string error_message))
                {
                    // Connection failures use StatusCode_Error, while download failures and
                    // exceptions below use StatusCode_Failure.
                    return new Download.GetContentStreamResult(StatusCodes.StatusCode_Error, error_message);   //e.g. not authenticated
                }

                using (session)
                {
                    //cache the file

                    string file_path = node_id;
                    // "/out/report.pdf" yields "report.pdf"; if the id has no slash, LastIndexOf
                    // is -1 and the whole id is the name.
                    string file_name = file_path.Substring(file_path.LastIndexOf('/') + 1);
                    string file_folder_path = file_path.Substring(0, file_path.LastIndexOf('/'));

                    string extension = Path.GetExtension(file_name);

                    // The temp file keeps only the server file's extension. The server file's own
                    // name goes back as FileName, after invalid characters are removed.
                    string temp_file_path = FileSystemUtil.GenerateTempFilePath(Path.GetTempPath(), extension);

                    context.LogDebugMessage(LogLevel.Trace, $"Opening file stream '{temp_file_path}'");

                    // DeleteOnClose removes the temp file when the stream is disposed, either by
                    // the consumer after success or by the finally block below.
                    // FileShare.ReadWrite lets other handles open the file in the meantime.
                    var file_stream = new FileStream(temp_file_path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);

                    bool success = false;

                    try
                    {
                        success = session.DownloadFile(file_path, false, file_stream, out error_message);

                        if (success)
                        {
                            // The download leaves the stream at its end; the caller reads it from the start.
                            file_stream.Position = 0;

                            return new Download.GetContentStreamResult()
                            {
                                Status = StatusCodes.StatusCode_Success,
                                FileName = FileSystemUtil.RemoveInvalidNameCharacters(file_name, context, LogLevel.Trace),
                                ContentStream = file_stream,
                                ContentLength = file_stream.Length,
                            };
                        }
                        else
                        {
                            return new Download.GetContentStreamResult(StatusCodes.StatusCode_Failure, error_message);
                        }
                    }
                    finally
                    {
                        // On success the stream belongs to the returned result and must stay open.
                        // Any other exit, including an exception from DownloadFile, closes it and
                        // so deletes the temp file.
                        if (!success)
                        {
                            file_stream.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                context.LogException(LogLevel.Error, e);
                // Exceptions become a Failure result carrying the exception message, after being
                // logged at Error level.
                return new Download.GetContentStreamResult(StatusCodes.StatusCode_Failure, e.Message);
            }
        }
    }
}
