using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Ftp.Forms;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriraTor.Connectors.Ftp.Tests
{
	/// <summary>
	/// The local vsftpd that scripts/ftp-server.sh starts, and a folder of the test's own on it.
	/// Tests begin behind the licence check by setting the Ftp2 replacement's switch here.
	/// </summary>
	static class Server
	{
		public static readonly string Root = Environment.GetEnvironmentVariable("FTP_ROOT") ?? "/tmp/priraftp/root";
		public const string User = "priraftp", Password = "priraftp-pass";

		static Server()
		{
			Chilkat.Ftp2.UnlockedForTests = true;
		}

		/// <summary>
		/// A new folder on the server, "/" + its name; seeded files are older than 30 s unless fresh.
		/// </summary>
		public static string NewFolder(params string[] files)
		{
			var folder = "/t" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Directory.CreateDirectory(Local(folder));
			foreach (var file in files)
			{
				var path = Local(folder + "/" + file.TrimEnd('!'));
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, file);
				File.SetLastWriteTime(path, file.EndsWith("!") ? DateTime.Now : DateTime.Now.AddMinutes(-5));
			}
			Process.Start("chmod", "-R a+rwX " + Local(folder)).WaitForExit();
			return folder;
		}

		public static string Local(string server_path) => Root + server_path;

		public static string[] List(string server_path) => Directory.GetFileSystemEntries(Local(server_path)).Select(Path.GetFileName).OrderBy(name => name).ToArray();

		public static Settings Connection(Action<ISettings> define, string security = "None", int port = 2121, string user = User, string password = Password)
		{
			var settings = new Settings();
			define(settings);
			settings["Server"].Value = "127.0.0.1";
			settings["Port"].Value = port.ToString();
			settings["Username"].Value = user;
			settings["Password"].Value = password;
			settings["SecurityType"].Value = security;
			return settings;
		}

		/// <summary>
		/// Drives the browse form once it shows: the action gets the form and its list.
		/// </summary>
		public static void OnBrowseForm(Action<FolderBrowse_Form, ListView> drive)
		{
			var timer = new Timer { Interval = 100 };
			timer.Tick += (sender, e) =>
			{
				var form = Application.OpenForms.OfType<FolderBrowse_Form>().FirstOrDefault(f => f.Visible);
				if (form != null)
				{
					timer.Dispose();
					drive(form, (ListView)form.Controls.Find("FTP_ListView", true)[0]);
				}
			};
			timer.Start();
		}

		public static void Press(Form form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

		public static void Choose(FolderBrowse_Form form, ListView list, string name)
		{
			list.Items.Cast<ListViewItem>().First(item => item.Text == name).Selected = true;
			Press(form, "OK_Button");
		}
	}
}
