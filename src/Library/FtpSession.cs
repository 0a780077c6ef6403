/*
 * Wraps one Chilkat FTP connection and offers connect, upload, download, delete and listing
 * operations on it, reporting failures as a false result plus an error message rather than
 * throwing, except for the listing methods and the constructor. All operations share the
 * connection's current remote directory: SetCurrentDirectory or CreateDirectory moves it, and the
 * file-level calls then pass bare file names relative to it, so the directory change must come
 * first. Connect keeps the last successful ConnectParameters so a repeat call with the same
 * settings reuses the open session. Batch downloads run GetDownloadFilenames to classify the
 * listing, then download or delete each file and advance the caller's progress item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Ftp.Types;

namespace PriraTor.Connectors.Ftp.Library
{
    /// <summary>
    /// Owns the Chilkat connection until Dispose; every method except Dispose dereferences
    /// _ftpConnection, so the session must not be used after disposal.
    /// </summary>
    internal class FtpSession : IDisposable
    {
        private const string UNLOCK_CODE = "<chilkat-unlock-code>";

        /// <summary>
        /// Replaceable through the Logger property so the same session can log into a different
        /// context.
        /// </summary>
        private IContextBase _logger;
        private Chilkat.Ftp2 _ftpConnection;
        /// <summary>
        /// Settings of the last successful Connect; ConnectionHasChanged compares against these to
        /// decide whether an open connection can be reused.
        /// </summary>
        private ConnectParameters _connectionParams;
        private bool _isDisposed;

        public FtpSession(IContextBase logger)
        {
            // A null logger is rejected here because every method logs unconditionally.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _logger.LogDebugMessage(LogLevel.Fine, "Initialising FTP component");

            _ftpConnection = new Chilkat.Ftp2();

            _logger.LogDebugMessage(LogLevel.Debug, "Unlocking FTP component");
                            
            // The component must be unlocked before any other call; on failure the Chilkat error
            // text becomes the exception message and no session is created.
            if (!_ftpConnection.UnlockComponent(UNLOCK_CODE))
            {
                throw new Exception(_ftpConnection.LastErrorText);
            }
        }

        public IContextBase Logger
        {
            get => _logger;
            set => _logger = value;
        }

        /// <summary>
        /// Returns true only when the server accepted the change; on a false result or an
        /// exception, error_message holds the reason and the connection's directory is left where
        /// it was.
        /// </summary>
        private bool SetCurrentDirectory(string path, out string error_message)
        {
            var ftp_success = false;
            error_message = "";

            try
            {
                // Get current directory to ensure FTP connect is started and any current file transfers complete
                _ftpConnection.GetCurrentRemoteDir(); 

                _logger.LogDebugMessage(LogLevel.Fine, $"Changing remote directory to '{path}'");
                ftp_success = _ftpConnection.ChangeRemoteDir(path);

                if (!ftp_success)
                {
                    error_message = $"Change remote directory to '{path}' failed.\n\n{_ftpConnection.LastErrorText}";
                    _logger.LogDebugMessage(LogLevel.Warning, error_message);
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                error_message = exception.Message;
                ftp_success = false;
            }

            return ftp_success;
        }
        
        /// <summary>
        /// Walks from the root one segment at a time, entering segments that exist and creating the
        /// ones that don't, so "/in/new" with only "/in" present creates just "new". On success the
        /// current remote directory is the target folder, which UploadFile relies on because
        /// PutFile gets a bare file name.
        /// </summary>
        private bool CreateDirectory(string target_folder, out string error_message)
        {
            error_message = "";

            try
            {
                // Change back to root folder
                if (!SetCurrentDirectory("/", out error_message))
                {
                    return false;
                }
                
                // Build and change to directory
                var directories = target_folder.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);

                foreach (var directory in directories)
                {
                    // A successful change means the segment already exists, so nothing is created.
                    var target_success = _ftpConnection.ChangeRemoteDir(directory);

                    if (target_success)
                    {
                        continue;
                    }
                    
                    // The combined path is only used for the log line; creation and the following
                    // change both use the bare segment name relative to the current directory.
                    var full_path = FtpPath.Combine(_ftpConnection.GetCurrentRemoteDir(), directory);
                    _logger.LogDebugMessage(LogLevel.Fine, "Creating FTP folder: " + full_path);

                    var create_success = _ftpConnection.CreateRemoteDir(directory);

                    if (create_success)
                    {
                        _logger.LogDebugMessage(LogLevel.Fine, "Successfully created folder");

                        var cd_success = _ftpConnection.ChangeRemoteDir(directory);

                        if (!cd_success)
                        {
                            error_message = $"Change remote directory failed - {_ftpConnection.LastErrorText}";
                            _logger.LogDebugMessage(LogLevel.Warning, error_message);

                            return false;
                        }
                    }
                    else
                    {
                        error_message = $"Failed to create folder - {_ftpConnection.LastErrorText}";
                        _logger.LogDebugMessage(LogLevel.Warning, error_message);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                error_message = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Carries a percentage (0 to 100) and a status text to UploadProgress subscribers.
        /// </summary>
        public class ProgressEventArgs
        {
            public ProgressEventArgs(int value, string message)
            {
                Value = value;
                Message = message;
            }

            public int Value { get; }

            public string Message { get; }
        }

        /// <summary>
        /// Raised on the calling thread at each upload step and once more with 100 when the upload
        /// finishes or fails.
        /// </summary>
        public event EventHandler<ProgressEventArgs> UploadProgress;

        /// <summary>
        /// Converts a step count into a percentage; with 3 steps, step 1 gives 1/3 = 0.333, times
        /// 100 is 33.33, and Convert.ToInt32 rounds it to 33, while step 2 gives 67.
        /// </summary>
        private void OnUploadProgress(int status_value, int status_max, string message)
        {
            // A zero or negative step yields 0 without dividing, so status_max is never used as a
            // divisor in that case.
            var percent = status_value > 0 ? decimal.Divide(status_value, status_max) : 0;

            OnUploadProgress(Convert.ToInt32(percent * 100), message);
        }

        private void OnUploadProgress(int progress, string message)
        {
            UploadProgress?.Invoke(this, new ProgressEventArgs(progress, message));
        }

        /// <summary>
        /// Ensures the target folder exists, makes it current, uploads the local file under its own
        /// name, and optionally uploads under a temporary extension and renames it afterwards.
        /// Returns false with error_message set when a step fails; progress is reported to 100 on
        /// every path except an exception.
        /// </summary>
        public bool UploadFile(string source_file, string target_folder, bool use_temporary_extension, string temporary_extension, out string error_message)
        {
            error_message = "";

            try
            {
                target_folder = FtpPath.GetFullPath(target_folder);

                var progress = 0;
                // Sets the divisor for the step percentages; on the path without a temporary
                // extension, steps 1 and 2 of 4 report 25 and 50 before the final 100.
                var number_of_steps = use_temporary_extension ? 3 : 4;

                OnUploadProgress(++progress, number_of_steps, "Changing directory on the FTP server");
                _logger.LogDebugMessage(LogLevel.Fine, "Target Directory = " + target_folder);

                // Make sure FtpClient's target directory exists
                if (!SetCurrentDirectory(target_folder, out error_message))
                {
                    // Failed to change to folder - try to create it and then change to it
                    if (!CreateDirectory(target_folder, out error_message))
                    {
                        OnUploadProgress(100, "Failed to upload file to FTP server");
                        _logger.LogDebugMessage(LogLevel.Error, "Failed to create folder " + target_folder);
                        return false;
                    }
                }

                // use_temporary_extension causes the file to upload with a temporary extension then renames it to
                // allow the destination system to get notification of the file upload completion
                var remote_filename = Path.GetFileName(source_file);
                // Built from the original name and used only for logging.
                var remote_filepath = FtpPath.Combine(target_folder, remote_filename);
                var original_extension = Path.GetExtension(source_file);

                if (use_temporary_extension)
                {
                    // For example "report.csv" with temporary_extension "tmp" becomes
                    // "report.tmp"; original_extension keeps ".csv" for the rename.
                    remote_filename = Path.ChangeExtension(remote_filename, temporary_extension);
                }

                OnUploadProgress(++progress, number_of_steps, "Uploading file to FTP server");
                _logger.LogDebugMessage(LogLevel.Fine, "Uploading file to the FTP server");
                _logger.LogDebugMessage(LogLevel.Fine, "FTP File = " + remote_filepath);

                // Must use binary otherwise files are corrupted
                _ftpConnection.SetTypeBinary();

                // The remote name is relative to the directory made current above, so the file
                // lands in target_folder.
                var success = AsyncUtil.DoWork(() => _ftpConnection.PutFile(source_file, remote_filename));

                if (!success)
                {
                    OnUploadProgress(100, "Upload file to FTP server failed");
                    _logger.LogDebugMessage(LogLevel.Error, "PutFile failed - " + _ftpConnection.LastErrorText);
                    error_message = "Failed to upload file " + remote_filename;
                    return false;
                }
                
                if (use_temporary_extension)
                {
                    OnUploadProgress(++progress, number_of_steps, "Renaming file on FTP server");
                    _logger.LogDebugMessage(LogLevel.Fine, "Renaming file on FTP server");

                    // Restores the extension taken from the local file, turning "report.tmp" back
                    // into "report.csv" in the same remote directory.
                    var new_remote_filename = Path.ChangeExtension(remote_filename, original_extension);

                    success = AsyncUtil.DoWork(() => _ftpConnection.RenameRemoteFile(remote_filename, new_remote_filename));
                    
                    if (!success)
                    {
                        OnUploadProgress(100, "Upload file to FTP server failed");
                        _logger.LogDebugMessage(LogLevel.Error, "RenameRemoteFile failed - " + _ftpConnection.LastErrorText);
                        error_message = "Failed to rename file " + remote_filename;
                        return false;
                    }
                }

                OnUploadProgress(100, "Upload file to FTP server completed");
                _logger.LogDebugMessage(LogLevel.Fine, "FTP upload to " + remote_filename + " completed successfully");
                
                return true;
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                error_message = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Determines whether the specified file name is in use on the server. 
        /// This is achieved by checking if the file was ALTERED in the last 30 seconds.
        /// This assumes the current time on the server is the same as the local client time.
        /// </summary>
        /// <param name="remote_filename">Filename of the remote file.</param>
        /// <returns>
        ///   <c>true</c> if in use; otherwise, <c>false</c>.
        /// </returns>
        private bool FileIsInUse(string remote_filename)
        {
            // Dont process files whose modified time is within the last 30 seconds
            return _ftpConnection.GetLastModifiedTimeByName(remote_filename) > DateTime.Now.AddSeconds(-30);
        }
        
        /// <summary>
        /// The index refers to the connection's current directory listing, so this must be called
        /// while that listing is the one being iterated.
        /// </summary>
        private bool FileIsInUse(int file_index)
        {
            // Dont process files whose modified time is within the last 30 seconds
            return _ftpConnection.GetLastModifiedTime(file_index) > DateTime.Now.AddSeconds(-30);
        }

        /// <summary>
        /// Reads one remote file fully into memory and writes it to target_stream, then optionally
        /// deletes it on the server. Returns false without writing when the folder can't be
        /// entered, the file was modified in the last 30 seconds, or the transfer yields no data.
        /// </summary>
        public bool DownloadFile(string remote_filepath, bool delete_server_file, Stream target_stream, out string error_message)
        {
            error_message = "";
            
            try
            {
                // Everything after the last '/' is the file name and everything before it the
                // folder, so "/in/data.csv" splits into "data.csv" and "/in".
                var remote_filename = remote_filepath.Substring(remote_filepath.LastIndexOf('/') + 1);
                var remote_folder = remote_filepath.Substring(0, remote_filepath.LastIndexOf('/'));
                remote_folder = FtpPath.GetFullPath(remote_folder);

                // The comparison is exact and case-sensitive; the directory is changed only when
                // it differs, which avoids a round trip when a caller has already moved there.
                if (!string.Equals(_ftpConnection.GetCurrentRemoteDir(), remote_folder))
                {
                    if (!SetCurrentDirectory(remote_folder, out error_message))
                    {
                        return false;
                    }
                }
                
                if (FileIsInUse(remote_filename))
                {
                    _logger.LogDebugMessage(LogLevel.Fine, "Not downloading FTP file '" + remote_filepath + "' - file is in use");
                    error_message = "Remote file '" + remote_filepath + "' is in use";
                    return false;
                }

                var file_size = _ftpConnection.GetSizeByName(remote_filename);
                _logger.LogDebugMessage(LogLevel.Fine, "Downloading FTP file '" + remote_filepath + "' (size = " + CommonFunctions.FormatFileSize(file_size) + ")");

                var remote_file_data = _ftpConnection.GetRemoteFileBinaryData(remote_filename);

                // A null result is always a failure; an empty array is accepted only when the
                // server reports a size of zero, so empty files still download.
                if (remote_file_data == null || (remote_file_data.Length == 0 && file_size != 0))
                {
                    _logger.LogDebugMessage(LogLevel.Error, "Failed to download FTP file. Error = " + _ftpConnection.LastErrorText);
                    error_message = _ftpConnection.LastErrorText;
                    return false;
                }
                
                _logger.LogDebugMessage(LogLevel.Fine, "Writing binary data to stream");
                // The stream is written before any deletion, so a failed delete leaves the data in
                // target_stream while the method still returns false.
                target_stream.Write(remote_file_data, 0, remote_file_data.Length);

                if (delete_server_file)
                {
                    _logger.LogDebugMessage(LogLevel.Fine, "Deleting FTP file '" + remote_filepath + "'");

                    if (!_ftpConnection.DeleteRemoteFile(remote_filename))
                    {
                        _logger.LogDebugMessage(LogLevel.Error, "Failed to delete FTP file " + remote_filepath + ", Error = " + _ftpConnection.LastErrorText);

                        // We failed to delete the file so dont bother returning it
                        return false;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                error_message = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Downloads one file from the current remote directory into save_to_folder and returns the
        /// local path it wrote; a failed transfer marks the partly written local file for deletion
        /// when the stream closes.
        /// </summary>
        private bool DownloadFile(string remote_filename, string save_to_folder, bool delete_server_file, out string local_filepath)
        {
            local_filepath = "";
            
            try
            {
                // The server name may hold characters the local file system rejects, so the local
                // name is cleaned while the remote name stays as the server gave it.
                var local_filename = FileSystemUtil.RemoveInvalidNameCharacters(remote_filename, _logger, LogLevel.Fine);

                // Uses the current remote directory, so the caller must already have changed into
                // the folder that holds the file; the stream overload then sees a matching
                // directory and skips the change.
                string remote_filepath = FtpPath.Combine(_ftpConnection.GetCurrentRemoteDir(), remote_filename);
                local_filepath = Path.Combine(save_to_folder, local_filename);

                if (File.Exists(local_filepath))
                {
                    // Avoids overwriting an existing local file by adding a numbered suffix in the
                    // "({0})" pattern.
                    local_filepath = CommonFunctions.AddNumericSuffix(local_filepath, "({0})");
                    _logger.LogDebugMessage(LogLevel.Fine, "Downloading FTP file '" + remote_filepath + "' to '" + local_filepath + "' as a local file already exists with the same name");
                }

                _logger.LogDebugMessage(LogLevel.Fine, "Opening file stream '" + local_filepath + "'");

                // FileMode.Create truncates any file at the chosen path, which after the suffix
                // step is a new name.
                using (var file_stream = new FileStream(local_filepath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.None))
                {
                    // The stream overload's error message is discarded here; its failure reasons
                    // are logged inside it.
                    var success = AsyncUtil.DoWork(() => DownloadFile(remote_filepath, delete_server_file, file_stream, out var error_message));

                    if (success == false)
                    {
                        // The file download failed - make sure the file is deleted before closing
                        // This may happen if the target file is still being FTP'd by another process
                        FileSystemUtil.SetStreamToBeDeletedOnClose(_logger, file_stream);
                        return false;
                    }
                    
                    _logger.LogDebugMessage(LogLevel.Fine, "Download file successful");
                    return true;
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                return false;
            }
        }

        /// <summary>
        /// Deletes a file in the current remote directory unless it was modified within the last 30
        /// seconds; an in-use file, a refused delete or an exception all return false.
        /// </summary>
        internal bool DeleteFile(string remote_filename)
        {
            var success = true;

            try
            {
                var remote_filepath = FtpPath.Combine(_ftpConnection.GetCurrentRemoteDir(), remote_filename);

                if (!FileIsInUse(remote_filename))
                {
                    _logger.LogDebugMessage(LogLevel.Fine, $"Deleting FTP file '{remote_filepath}'");
                    success = AsyncUtil.DoWork(() => _ftpConnection.DeleteRemoteFile(remote_filename));

                    if (!success)
                    {
                        _logger.LogDebugMessage(LogLevel.Error, $"Delete FTP file '{remote_filepath}' failed. Error = {_ftpConnection.LastErrorText}");
                    }
                }
                else
                {
                    _logger.LogDebugMessage(LogLevel.Fine, $"Not deleting FTP file '{remote_filepath}' - file is in use");
                    success = false;
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Lists the current remote directory and sorts its plain files into those to download and
        /// those to delete by wildcard, skipping directories, unnamed entries and files modified in
        /// the last 30 seconds. Both output arrays start null and are only created when a name is
        /// appended.
        /// </summary>
        private bool GetDownloadFilenames(string download_matching_wildcards, string delete_matching_wildcards, int file_count_limit, out string[] files_to_download, out string[] files_to_delete)
        {
            var success = true;

            files_to_download = null;
            files_to_delete = null;
            
            try
            {
                // An empty or null download pattern selects every file.
                if (string.IsNullOrEmpty(download_matching_wildcards))
                {
                    download_matching_wildcards = "*.*";
                }

                // Set the list pattern to ensure we list all directories
                _ftpConnection.DirListingCharset = "utf-8";
                // The list pattern is set to match every entry so that nothing is filtered before
                // the wildcard checks.
                _ftpConnection.ListPattern = "*.*";

                var number_of_files = AsyncUtil.DoWork(() => _ftpConnection.NumFilesAndDirs);

                // A file_count_limit of 0 means no cap; otherwise listing stops once that many
                // download names are collected, while delete names are not counted.
                for (var i = 0; i < number_of_files && (file_count_limit == 0 || ArrayUtil.Length(files_to_download) < file_count_limit) ; i++)
                {
                    var is_not_directory = _ftpConnection.GetIsDirectory(i) == false;

                    if (is_not_directory
                        && _ftpConnection.GetFilename(i) != null
                        && !FileIsInUse(i))
                    {
                        var ftp_filename = _ftpConnection.GetFilename(i);
                        var local_filename = FileSystemUtil.RemoveInvalidNameCharacters(ftp_filename, _logger, LogLevel.Fine);

                        // Matching uses the cleaned local name, but the server name is stored,
                        // because later calls address the file on the server.
                        var matches_download = FileSystemUtil.FilenameMatchesWildcard(local_filename, download_matching_wildcards, true);

                        if (matches_download)
                        {
                            _logger.LogDebugMessage(LogLevel.Debug, $"Adding FTP file {ftp_filename} to download filenames");
                            ArrayUtil.Append(ref files_to_download, ftp_filename);
                        }
                        else if (FileSystemUtil.FilenameMatchesWildcard(local_filename, delete_matching_wildcards, true))
                        {
                            _logger.LogDebugMessage(LogLevel.Debug, $"Adding FTP file {ftp_filename} to delete filenames");
                            ArrayUtil.Append(ref files_to_delete, ftp_filename);
                        }
                        else
                        {
                            _logger.LogDebugMessage(LogLevel.Debug, $"Not downloading or deleting FTP file {ftp_filename}");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Resolves a remote path to a node describing it by listing its parent folder and matching
        /// the name case-insensitively; throws when the parent can't be entered or the name isn't
        /// listed.
        /// </summary>
        public FtpNode GetFolderOrFile(string remote_path)
        {
            remote_path = FtpPath.GetFullPath(remote_path);

            // The root has no parent to list, so a synthetic directory node is returned for it.
            if (string.IsNullOrEmpty(remote_path) || string.Equals(remote_path, "/"))
            {
                return new FtpNode
                {
                    Name = "ROOT",
                    Size = 0,
                    IsDirectory = true,
                    IsSymbolicLink = false,
                    Path = "/"
                };
            }

            // The trailing slash is removed so "/in/sub/" splits into name "sub" and folder "/in".
            remote_path = remote_path.TrimEnd('/');

            var remote_name = remote_path.Substring(remote_path.LastIndexOf('/') + 1);
            var remote_folder_path = remote_path.Substring(0, remote_path.LastIndexOf('/'));

            if (! SetCurrentDirectory(FtpPath.GetFullPath(remote_folder_path), out var error_message))
            {
                throw new Exception(error_message);
            }

            // The first entry whose name matches is returned, so names differing only in case
            // resolve to whichever the server lists first.
            for (var i = 0; i < _ftpConnection.NumFilesAndDirs; i++)
            {
                if (string.Equals(_ftpConnection.GetFilename(i), remote_name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return new FtpNode
                    {
                        Name = remote_name,
                        Size = _ftpConnection.GetSize64(i),
                        IsDirectory = _ftpConnection.GetIsDirectory(i),
                        IsSymbolicLink = _ftpConnection.GetIsSymbolicLink(i),
                        Path = FtpPath.Combine(remote_folder_path, remote_name)
                    };
                }
            }
            
            throw new Exception("Could not find remote file or folder '" + remote_path + "'");
        }

        /// <summary>
        /// Makes folder_path the current remote directory and returns a node for every entry in it,
        /// directories and links included; throws if the folder can't be entered.
        /// </summary>
        public IEnumerable<FtpNode> GetFolderChildren(string folder_path)
        {
            folder_path = FtpPath.GetFullPath(folder_path);

            if (! SetCurrentDirectory(folder_path, out var error_message))
            {
                throw new Exception(error_message);
            }
            
            _logger.LogDebugMessage(LogLevel.Fine, "Querying FTP files and directories");

            var list = new List<FtpNode>();
                    
            for (int i = 0; i < _ftpConnection.NumFilesAndDirs; i++)
            {
                var node = new FtpNode
                {
                    Name = _ftpConnection.GetFilename(i),
                    Size = _ftpConnection.GetSize64(i),
                    IsDirectory = _ftpConnection.GetIsDirectory(i),
                    IsSymbolicLink = _ftpConnection.GetIsSymbolicLink(i)
                };

                node.Path = FtpPath.Combine(folder_path, node.Name);

                list.Add(node);
            }

            return list;
        }

        /// <summary>
        /// Enters ftp_folder, classifies its files, downloads the matching ones into save_to_folder
        /// and deletes the ones matching the delete pattern, collecting the local paths written. A
        /// failed download or delete stops its loop and sets error_message; exceptions are logged
        /// and turned into false.
        /// </summary>
        public bool DownloadFiles(string ftp_folder, string download_matching_wildcards, string delete_matching_wildcards, string save_to_folder, bool delete_server_file, IProgressItem progress_item, int file_count_limit, out List<string> file_paths, out string error_message)
        {
            var success = true;

            file_paths = new List<string>();
            error_message = "";
            
            try
            {
                ftp_folder = FtpPath.GetFullPath(ftp_folder);
                // This makes ftp_folder current, which GetDownloadFilenames, the private
                // DownloadFile and DeleteFile all rely on since they use bare names.
                success = SetCurrentDirectory(ftp_folder, out error_message); // Ensure we are in the correct FTP directory

                string[] files_to_download = null, files_to_delete = null;

                if (success)
                {
                    if (! GetDownloadFilenames(download_matching_wildcards, delete_matching_wildcards, file_count_limit, out files_to_download, out files_to_delete))
                    {
                        error_message = "Unable to get filenames from FTP directory";
                        success = false;
                    }
                }

                if (success)
                {
                    // One extra step is added to the maximum; with 2 downloads and 1 delete,
                    // StatusMax is 4 and file_index runs 1 to 3.
                    progress_item.StatusMax = ArrayUtil.Length(files_to_download) + ArrayUtil.Length(files_to_delete) + 1;
                    var file_index = 0;

                    // Download files
                    for (var i = 0; i < ArrayUtil.Length(files_to_download); i++)
                    {
                        progress_item.Update($"Importing FTP file {files_to_download[i]}", ++file_index);

                        if (DownloadFile(files_to_download[i], save_to_folder, delete_server_file, out var local_filepath))
                        {
                            file_paths.Add(local_filepath);
                        }
                        else
                        {
                            error_message = "Unable to download FTP file " + files_to_download[i];
                            success = false;
                            break;
                        }
                    }

                    // Delete files
                    for (var i = 0; i < ArrayUtil.Length(files_to_delete); i++)
                    {
                        progress_item.Update($"Deleting FTP file {files_to_delete[i] }", ++file_index);
                        
                        if (! DeleteFile(files_to_delete[i]))
                        {
                            error_message = "Unable to delete FTP file " + files_to_delete[i];
                            success = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(LogLevel.Error, exception);
                error_message = exception.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Determines whether we are connected and authenticated to an FTP server
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            return _ftpConnection.IsConnected;
        }

        private void SetConnectTimeout(int connect_timeout)
        {
            _logger.LogDebugMessage(LogLevel.Fine, "Setting ConnectTimeout = " + connect_timeout);
            _ftpConnection.ConnectTimeout = connect_timeout;
        }

        public bool Connect(ConnectParameters connection_params, out string error_message)
        {
            var success = false;
            error_message = "";

            try
            {
                // An open connection is reused only when server, port, user, password, security
                // and connection type all match; the timeout is still reapplied because it may
                // differ.
                if (_ftpConnection.IsConnected && !ConnectionHasChanged(connection_params))
                {
                    _logger.LogDebugMessage(LogLevel.Fine, "Using Existing Connection");
                    SetConnectTimeout(connection_params.ConnectTimeout);
                    success = true;
                }
                else
                {
                    // Any other open connection is closed before its properties are replaced.
                    if (_ftpConnection.IsConnected)
                    {
                        Disconnect();
                    }

                    _connectionParams = new ConnectParameters();
                    _ftpConnection.Hostname = connection_params.Server;
                    _ftpConnection.Port = connection_params.Port;
                    _ftpConnection.Username = connection_params.Username;
                    _ftpConnection.Password = connection_params.Password;

                    // Reset any current security settings
                    _ftpConnection.Ssl = false;
                    _ftpConnection.AuthTls = false;

                    if (connection_params.SecurityType == SecurityTypes.ExplicitSSLTLS)
                    {
                        _logger.LogDebugMessage(LogLevel.Fine, "Setting FTP security = Explicit TLS/SSL");
                        _ftpConnection.AuthTls = true;
                    }

                    if (connection_params.SecurityType == SecurityTypes.ImplicitSSLTLS)
                    {
                        _logger.LogDebugMessage(LogLevel.Fine, "Setting FTP security = Implicit TLS/SSL");
                        _ftpConnection.Ssl = true;
                    }

                    var connection_type = Enum.GetName(typeof(ConnectionTypes),connection_params.ConnectionType);
                    _logger.LogDebugMessage(LogLevel.Fine, "Setting connection type = " + connection_type);
                    // Any connection type other than Passive selects active mode.
                    _ftpConnection.Passive = connection_params.ConnectionType == ConnectionTypes.Passive;

                    _logger.LogDebugMessage(LogLevel.Fine, $"Connecting to FTP server = {connection_params.Server}, Port = {connection_params.Port}");
                    success = AsyncUtil.DoWork(() => _ftpConnection.Connect());

                    if (success)
                    {
                        _logger.LogDebugMessage(LogLevel.Fine, $"Authenticated user {connection_params.Username}");

                        SetConnectTimeout(connection_params.ConnectTimeout);
                        // The parameters are stored only after a successful connect, so a failed
                        // attempt never counts as a reusable match.
                        _connectionParams = connection_params;
                        _logger.LogDebugMessage(LogLevel.Fine, "Setting DirListingCharset = 'UTF-8'");
                        _ftpConnection.DirListingCharset = "utf-8";
                    }
                    else
                    {
                        error_message = GetConnectionErrorMessage();
                        _logger.LogDebugMessage(LogLevel.Fine, $"FTP connection failed - {error_message}");
                        _logger.LogDebugMessage(LogLevel.Fine, $"FTP error code = {_ftpConnection.ConnectFailReason}");
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogDebugMessage(LogLevel.Error, exception.Message);
                error_message = exception.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Reconnects using the host, credentials and security settings already set on the
        /// component by the last Connect, and throws with the Chilkat error text if that fails.
        /// </summary>
        internal void EnsureConnected()
        {
            if (!IsConnected())
            {
                _logger.LogDebugMessage(LogLevel.Fine, "Reconnecting to server");

                if (! _ftpConnection.Connect())
                {
                    throw new Exception($"Reconnect to server failed.\n\n{_ftpConnection.LastErrorText}");
                }
            }
        }

        /// <summary>
        /// Maps known connect-failure codes to readable text; any other code falls back to the
        /// component's last error text.
        /// </summary>
        private string GetConnectionErrorMessage()
        {
            switch (_ftpConnection.ConnectFailReason)
            {
                case 1: return "Empty hostname";
                case 2: return "DNS lookup failed";
                case 3: return "DNS timeout.";
                case 4: return "Aborted by application.";
                case 5: return "Internal failure.";
                case 6: return "Connect timed out.";
                case 7: return "Connect Rejected (or failed for some other reason).";

                case 100: return "Internal channel error.";
                case 101: return "Failed to create credentials.";
                case 102: return "Failed to send initial message to proxy.";
                case 103: return "Handshake failed.";
                case 104: return "Failed to obtain remote certificate.";
                case 300: return "Async operation in progress.";
                case 301: return "Invalid login or password.";
            }

            return _ftpConnection.LastErrorText;
        }

        /// <summary>
        /// Server and user name are compared ignoring case, while the password is compared
        /// case-sensitively.
        /// </summary>
        private bool ConnectionHasChanged(ConnectParameters new_connection_params)
        {
            return string.Compare(_connectionParams.Server, new_connection_params.Server, true) != 0 ||
                   _connectionParams.Port != new_connection_params.Port ||
                   string.Compare(_connectionParams.Username, new_connection_params.Username, true) != 0 ||
                   string.Compare(_connectionParams.Password, new_connection_params.Password, false) != 0 ||
                   _connectionParams.SecurityType != new_connection_params.SecurityType ||
                   _connectionParams.ConnectionType != new_connection_params.ConnectionType;
        }

        /// <summary>
        /// Errors while disconnecting are only logged, so callers such as Connect can go on and
        /// reconnect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _logger.LogDebugMessage(LogLevel.Fine, "Disconnecting");
                _ftpConnection.Disconnect();
            }
            catch (Exception e)
            {
                _logger.LogDebugMessage(LogLevel.Error, e.Message);
            }
        }

        /// <summary>
        /// Repeat calls do nothing further because the connection is released only on the first
        /// call and the field is then cleared.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                // FTP connection is disposable
                if (_ftpConnection != null)
                {
                    _ftpConnection.Dispose();
                    _ftpConnection = null;
                }
            }

            _isDisposed = true;
        }
    }
}
