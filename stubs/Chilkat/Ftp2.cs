// Stand-in for the Chilkat Ftp2 component (no Chilkat package is served): only the members that
// FtpSession uses, handing the FTP work on to FluentFTP. Remote names may be relative to the
// current remote directory, as with the component it replaces.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using FluentFTP;
using FluentFTP.Exceptions;

namespace Chilkat
{
	public class Ftp2 : IDisposable
	{
		/// <summary>
		/// The licence check stays in force: UnlockComponent refuses unless a test's own code has
		/// set this switch.
		/// </summary>
		public static bool UnlockedForTests;

		FtpClient _client;
		FtpListItem[] _listing;
		bool _unlocked;

		public string Hostname { get; set; }
		public int Port { get; set; } = 21;
		public string Username { get; set; }
		public string Password { get; set; }
		public bool AuthTls { get; set; }
		public bool Ssl { get; set; }
		public bool Passive { get; set; } = true;
		public int ConnectTimeout { get; set; } = 30;
		/// <summary>
		/// Stored but never read in this stub; Chilkat uses it to decode file names in directory
		/// listings.
		/// </summary>
		public string DirListingCharset { get; set; }
		public string LastErrorText { get; private set; } = "";
		public int ConnectFailReason { get; private set; }

		string _listPattern = "*";
		public string ListPattern
		{
			get => _listPattern;
			set { _listPattern = value; _listing = null; }
		}

		public bool IsConnected => _client != null && _client.IsConnected && _client.IsAuthenticated;

		/// <summary>
		/// The code passed in is ignored here and the result depends only on UnlockedForTests,
		/// whereas Chilkat's accepts any string to start a trial and a purchased code for a full
		/// unlock.
		/// </summary>
		public bool UnlockComponent(string unlock_code)
		{
			_unlocked = UnlockedForTests;
			LastErrorText = _unlocked ? "" : "The FTP component is locked: no valid unlock code.";
			return _unlocked;
		}

		public bool Connect()
		{
			ConnectFailReason = 0;
			if (!_unlocked) return Fail(new InvalidOperationException("The FTP component is locked."));
			if (string.IsNullOrEmpty(Hostname)) { ConnectFailReason = 1; return Fail(new ArgumentException("Empty hostname")); }
			Disconnect();
			var config = new FtpConfig
			{
				EncryptionMode = Ssl ? FtpEncryptionMode.Implicit : AuthTls ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None,
				ValidateAnyCertificate = true,
				DataConnectionType = Passive ? FtpDataConnectionType.PASV : FtpDataConnectionType.PORT,
				ConnectTimeout = ConnectTimeout * 1000,
				SslProtocols = SslProtocols.Tls12,
				TimeConversion = FtpDate.LocalTime
			};
			_client = new FtpClient(Hostname, Username, Password, Port, config, null);
			try
			{
				_client.Connect();
				return true;
			}
			catch (Exception e)
			{
				ConnectFailReason = e is FtpAuthenticationException ? 301 : e is AuthenticationException ? 103 : e is TimeoutException ? 6 : 5;
				if (ConnectFailReason == 5 || ConnectFailReason == 6)
				{
					// FluentFTP does not keep the socket's reason, so a plain connection tells it.
					try
					{
						using (var tcp = new TcpClient())
						{
							ConnectFailReason = tcp.ConnectAsync(Hostname, Port).Wait(ConnectTimeout * 1000) ? 5 : 6;
						}
					}
					catch (Exception probe) when (probe.GetBaseException() is SocketException socket)
					{
						var lookup_failed = socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData;
						ConnectFailReason = lookup_failed ? 2 : socket.SocketErrorCode == SocketError.TimedOut ? 6 : 7;
					}
				}
				Disconnect();
				return Fail(e);
			}
		}

		public void Disconnect()
		{
			_listing = null;
			if (_client == null) return;
			try { _client.Disconnect(); } catch { }
			_client.Dispose();
			_client = null;
		}

		public string GetCurrentRemoteDir() => Run(() => _client.GetWorkingDirectory(), null);

		public bool ChangeRemoteDir(string path) => Run(() => { _client.SetWorkingDirectory(Absolute(path)); _listing = null; return true; });

		public bool CreateRemoteDir(string path) => Run(() => _client.CreateDirectory(Absolute(path), false));

		public bool DeleteRemoteFile(string name) => Run(() => { _client.DeleteFile(Absolute(name)); _listing = null; return true; });

		public bool RenameRemoteFile(string name, string new_name) => Run(() => { _client.Rename(Absolute(name), Absolute(new_name)); _listing = null; return true; });

		public void SetTypeBinary() { }

		public bool PutFile(string local_path, string remote_name) => Run(() =>
		{
			_listing = null;
			return _client.UploadFile(local_path, Absolute(remote_name), FtpRemoteExists.Overwrite) == FtpStatus.Success;
		});

		public byte[] GetRemoteFileBinaryData(string remote_name) => Run(() => _client.DownloadBytes(out var data, Absolute(remote_name)) ? data : null, null);

		public int GetSizeByName(string remote_name) => Run(() => (int)_client.GetFileSize(Absolute(remote_name)), -1);

		public DateTime GetLastModifiedTimeByName(string remote_name) => Run(() => _client.GetModifiedTime(Absolute(remote_name)), DateTime.MinValue);

		public int NumFilesAndDirs => Listing()?.Length ?? -1;

		public string GetFilename(int index) => Item(index)?.Name;

		public bool GetIsDirectory(int index) => Item(index)?.Type == FtpObjectType.Directory;

		public bool GetIsSymbolicLink(int index) => Item(index)?.Type == FtpObjectType.Link;

		public long GetSize64(int index) => Item(index)?.Size ?? -1;

		public DateTime GetLastModifiedTime(int index) => Item(index) is FtpListItem item ? GetLastModifiedTimeByName(item.FullName) : DateTime.MinValue;

		public void Dispose() => Disconnect();

		FtpListItem Item(int index)
		{
			var listing = Listing();
			return listing != null && index >= 0 && index < listing.Length ? listing[index] : null;
		}

		FtpListItem[] Listing()
		{
			if (_listing == null)
			{
				// "*.*" lists every entry, folders too; other patterns match '*' and '?' by name.
				var regex = new Regex("^" + Regex.Escape(ListPattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
				_listing = Run(() => _client.GetListing(_client.GetWorkingDirectory())
					.Where(item => ListPattern == "*.*" || regex.IsMatch(item.Name)).ToArray(), null);
			}
			return _listing;
		}

		string Absolute(string path)
		{
			if (string.IsNullOrEmpty(path)) throw new ArgumentException("Empty remote path");
			return path.StartsWith("/") ? path : _client.GetWorkingDirectory().TrimEnd('/') + "/" + path;
		}

		bool Run(Func<bool> work) => Run(work, false);

		T Run<T>(Func<T> work, T failed)
		{
			try
			{
				if (!IsConnected) throw new InvalidOperationException("Not connected to an FTP server.");
				LastErrorText = "";
				return work();
			}
			catch (Exception e)
			{
				Fail(e);
				return failed;
			}
		}

		bool Fail(Exception e)
		{
			LastErrorText = e.InnerException == null ? e.Message : e.Message + " " + e.InnerException.Message;
			return false;
		}
	}
}
