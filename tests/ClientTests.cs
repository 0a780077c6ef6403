/*
 * Tests the FTP connector end to end through its registered actions, against the test FTP server
 * wrapped by Server. xUnit builds a new instance for every test, so each test gets its own
 * context, action registry, connector and temporary download folder. The constructor loads the
 * connector and registers its actions, and Dispose unloads it and removes the folder. Settings
 * come from each action's own SettingDefinitions through Define, and connection settings come from
 * Connection. Browse dialogs are driven by callbacks given to Server.OnBrowseForm, which select
 * list items, send keys and press buttons.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PriraTor.Connectors.Ftp.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Host;
using Xunit;

namespace PriraTor.Connectors.Ftp.Tests
{
	public class ClientTests : IDisposable
	{
		/// <summary>
		/// Passed as both pattern lists. The routing import test shows that an empty include list
		/// takes every file.
		/// </summary>
		static readonly string[] None = new string[0];
		readonly ConsoleContext _context = new ConsoleContext();
		readonly ConnectorActions _actions = new ConnectorActions();
		readonly Client.Connector _connector = new Client.Connector();
		/// <summary>
		/// The GUID in "N" format is 32 hex digits, which gives each test instance a download
		/// folder no other run uses.
		/// </summary>
		readonly string _target = Path.Combine(Path.GetTempPath(), "priraftp-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// The folder must exist before any action downloads into it. Load runs before
		/// RegisterActions so the actions are registered on a loaded connector.
		/// </summary>
		public ClientTests()
		{
			Directory.CreateDirectory(_target);
			_connector.Load(_context);
			_connector.RegisterActions(_context, _actions);
		}

		public void Dispose()
		{
			// Unloading first closes any cached session, as the last test asserts. The folder is
			// then deleted recursively because tests leave files in it.
			_connector.Unload(_context);
			Directory.Delete(_target, true);
		}

		/// <summary>
		/// Port 2121 serves the plain and explicit TLS cases, and the implicit TLS case passes
		/// 2990. The connector's own SettingDefinitions is passed in, so the connection carries
		/// every setting the connector defines.
		/// </summary>
		Settings Connection(string security = "None", int port = 2121, string user = Server.User, string password = Server.Password) =>
			Server.Connection(settings => _connector.SettingDefinitions(_context, settings), security, port, user, password);

		static Settings Define(Func<ISettings, bool> definitions)
		{
			// The bool returned by the definitions callback is ignored. Only the settings it
			// registers matter.
			var settings = new Settings();
			definitions(settings);
			return settings;
		}

		static void KeyPress(FolderBrowse_Form form, ListView list, char key)
		{
			// Calls the form's non-public instance handler by reflection, with the list as sender.
			// If the handler is renamed, GetMethod returns null and the Invoke call throws.
			typeof(FolderBrowse_Form).GetMethod("FTP_ListView_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { list, new KeyPressEventArgs(key) });
		}

		[Fact]
		public void BrowseSetting_SelectsAFolderAndKeepsTheFormPosition()
		{
			var folder = Server.NewFolder("sub/a.txt");
			var action = _actions.Create<IJobImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			// Substring(1) drops the leading character of the returned folder path, because list
			// items show the bare name. The browse is expected to hand back the full path.
			Server.OnBrowseForm((form, list) => Server.Choose(form, list, folder.Substring(1)));

			Assert.Equal(folder, settings.Browse("ImportFolder", _context, Connection()));
			// Four comma-separated integers. Only the first two may be negative.
			Assert.Matches(@"^-?\d+,-?\d+,\d+,\d+$", settings["FolderBrowseFormPosition"].Value);
		}

		[Fact]
		public void BrowseForm_EnterOpensAFolderAndUpGoesBack()
		{
			var folder = Server.NewFolder("sub/deeper/x.txt");
			var action = _actions.Create<IUploadDocument>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			string[] seen = null;
			Server.OnBrowseForm((form, list) =>
			{
				// Enter on the chosen folder opens it. Item 0 inside it is then opened as well,
				// and its listing is expected to be just "deeper", the entry under "sub".
				list.Items.Cast<ListViewItem>().First(item => item.Text == folder.Substring(1)).Selected = true;
				KeyPress(form, list, '\r');
				list.Items[0].Selected = true;
				KeyPress(form, list, '\r');
				seen = list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
				// Going up one level returns to the chosen folder, so OK returns that folder
				// rather than the one that was opened last.
				Server.Press(form, "NavigateUp_Button");
				Server.Press(form, "OK_Button");
			});

			// "old" must be replaced through the ref parameter on success.
			var value = "old";
			var result = action.BrowseStaticFieldValue(_context, Connection(), settings, new FieldSet(), "Folder", ref value);

			Assert.Equal(new[] { "deeper" }, seen);
			Assert.Equal(ActionResult.Success, result);
			Assert.Equal(folder, value);
		}

		[Fact]
		public void BrowseSetting_CancelKeepsTheOldValue()
		{
			var action = _actions.Create<IRoutingOutputDocument>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["TargetFolder"].Value = "/kept";
			Server.OnBrowseForm((form, list) => Server.Press(form, "Cancel_Button"));

			// A cancelled browse returns null and must leave the stored value untouched.
			Assert.Null(settings.Browse("TargetFolder", _context, Connection()));
			Assert.Equal("/kept", settings["TargetFolder"].Value);
		}

		[Fact]
		public void ImportDocument_DownloadsTheChosenFileUnderAFreeName()
		{
			var folder = Server.NewFolder("doc.pdf", "other.txt");
			// A local doc.pdf already exists, so the download has to take the next free name,
			// doc(1).pdf. The content assertion shows the server file holds its own name.
			File.WriteAllText(Path.Combine(_target, "doc.pdf"), "already here");
			var action = _actions.Create<IJobImportDocument>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["ImportFolder"].Value = folder;
			Server.OnBrowseForm((form, list) => Server.Choose(form, list, "doc.pdf"));

			var result = action.ImportDocument(_context, Connection(), settings, None, None, _target, out var path, null);

			Assert.Equal(ActionResult.Success, result);
			Assert.Equal(Path.Combine(_target, "doc(1).pdf"), path);
			Assert.Equal("doc.pdf", File.ReadAllText(path));
		}

		[Fact]
		public void ImportDocuments_SelectModeCancelAnswersCancelled()
		{
			var folder = Server.NewFolder("doc.pdf");
			var action = _actions.Create<IJobImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["ImportFolder"].Value = folder;
			settings["SelectFileToImport"].Value = "true";
			Server.OnBrowseForm((form, list) => Server.Press(form, "Cancel_Button"));

			// Cancelling the file choice when SelectFileToImport is on gives Cancelled and an
			// empty path, not a null one.
			Assert.Equal(ActionResult.Cancelled, action.ImportDocuments(_context, Connection(), settings, None, None, _target, out var path, null));
			Assert.Equal("", path);
		}

		[Fact]
		public void ImportDocuments_ImportsMatchingFilesSkipsFreshOnesAndDeletesTheDeleteList()
		{
			var folder = Server.NewFolder("a.pdf", "b.PDF", "fresh.pdf!", "x.log", "keep.txt");
			// empty.pdf is written directly into the server folder and backdated five minutes. The
			// test expects it imported even though it is empty.
			File.WriteAllText(Server.Local(folder + "/empty.pdf"), "");
			File.SetLastWriteTime(Server.Local(folder + "/empty.pdf"), DateTime.Now.AddMinutes(-5));
			var action = _actions.Create<IJobImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["ImportFolder"].Value = folder;

			// The include pattern "*.pdf" also matches b.PDF, so matching ignores case. The second
			// list names files to delete, so x.log disappears without being downloaded.
			var result = action.ImportDocuments(_context, Connection(), settings, new[] { "*.pdf" }, new[] { "*.log" }, _target, out var path, null);

			Assert.Equal(ActionResult.Success, result);
			Assert.Equal(new[] { "a.pdf", "b.PDF", "empty.pdf" }, Directory.GetFiles(_target).Select(Path.GetFileName).OrderBy(n => n));
			// fresh.pdf stays on the server and is not downloaded, as the test name says of fresh
			// files. keep.txt matches neither list and also stays. Imported files are gone from
			// the server afterwards.
			Assert.Equal(new[] { "fresh.pdf", "keep.txt" }, Server.List(folder));
		}

		[Fact]
		public void RoutingImport_EmptyListTakesAllFilesUpToTheLimit()
		{
			var folder = Server.NewFolder("a.txt", "b.txt", "c.txt");
			var action = _actions.Create<IRoutingImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["ImportFolder"].Value = folder;
			// With three files and a limit of 2, exactly two are downloaded and exactly one is
			// left on the server.
			settings["FileCountLimit"].Value = "2";

			Assert.Equal(ActionResult.Success, action.ImportDocuments(_context, Connection(), settings, None, None, _target, out _, null));
			Assert.Equal(2, Directory.GetFiles(_target).Length);
			Assert.Single(Server.List(folder));
		}

		[Fact]
		public void ImportDocuments_NavigationSymbolsInTheFolderFail()
		{
			var action = _actions.Create<IJobImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			// The ".." segment must make the import fail and report a user error before any file
			// is taken.
			settings["ImportFolder"].Value = "/in/../x";

			Assert.Equal(ActionResult.Failed, action.ImportDocuments(_context, Connection(), settings, None, None, _target, out _, null));
			Assert.Contains(_context.UserErrors, message => message.Contains("navigation symbols"));
		}

		[Fact]
		public void OutputDocument_UploadsIntoTheTargetFolderCreatingMissingFolders()
		{
			var folder = Server.NewFolder();
			var document = Path.Combine(_target, "out.pdf");
			File.WriteAllText(document, "output");
			var job = _actions.Create<IJobOutputDocument>();
			var routing = _actions.Create<IRoutingOutputDocument>();
			var job_settings = Define(s => job.SettingDefinitions(_context, s));
			var routing_settings = Define(s => routing.SettingDefinitions(_context, s));
			// The job target is absolute and names two folders that don't exist yet. The routing
			// target drops the leading slash and so must resolve to the same server folder.
			job_settings["TargetFolder"].Value = folder + "/new/deeper";
			routing_settings["TargetFolder"].Value = folder.Substring(1);

			Assert.Equal(ActionResult.Success, job.OutputDocument(_context, Connection(), job_settings, document, null, null));
			Assert.Equal(ActionResult.Success, routing.OutputDocument(_context, Connection(), routing_settings, document, null, null));
			Assert.Equal("output", File.ReadAllText(Server.Local(folder + "/new/deeper/out.pdf")));
			// Both uploads land where expected. The folder then holds the created "new" subtree
			// and the routing copy of out.pdf.
			Assert.Equal(new[] { "new", "out.pdf" }, Server.List(folder));
		}

		[Theory]
		[InlineData("Document and Index File", "true", "doc.pdf|doc.xml")]
		[InlineData("Document Only", "false", "doc.pdf")]
		[InlineData("Index File Only", "true", "doc.xml")]
		public void UploadDocument_StoresTheChosenFiles(string store, string use_temporary_extension, string expected)
		{
			var folder = Server.NewFolder();
			File.WriteAllText(Path.Combine(_target, "doc.pdf"), "document");
			File.WriteAllText(Path.Combine(_target, "doc.xml"), "index");
			var action = _actions.Create<IUploadDocument>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["store"].Value = store;
			settings["UseTemporaryExtension"].Value = use_temporary_extension;
			var fields = new FieldSet();
			// The action fills in its built-in upload fields first, so that "Folder" exists before
			// it is set.
			action.GetBuiltinUploadFields(_context, Connection(), settings, fields);
			fields.SetValue("Folder", folder + "/up");

			var result = action.UploadDocument(_context, Connection(), settings, fields, Path.Combine(_target, "doc.pdf"), Path.Combine(_target, "doc.xml"), null, null);

			Assert.Equal(ActionResult.Success, result);
			Assert.Equal(expected.Split('|'), Server.List(folder + "/up"));
		}

		[Theory]
		[InlineData("Explicit SSL/TLS", 2121, "Passive")]
		[InlineData("Implicit SSL/TLS", 2990, "Active")]
		[InlineData("None", 2121, "Active")]
		public void Connection_SecurityAndConnectionTypesWork(string security, int port, string connection_type)
		{
			var folder = Server.NewFolder("a.txt");
			// The connection type is set on the connection settings after Connection returns, so
			// each case tries one security mode with one transfer mode.
			var connection = Connection(security, port);
			connection["ConnectionType"].Value = connection_type;
			var action = _actions.Create<IRoutingImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["ImportFolder"].Value = folder;

			var output = _actions.Create<IRoutingOutputDocument>();
			var output_settings = Define(s => output.SettingDefinitions(_context, s));
			output_settings["TargetFolder"].Value = folder;

			Assert.Equal(ActionResult.Success, action.ImportDocuments(_context, connection, settings, None, None, _target, out _, null));
			// Uploads the file just downloaded back to the same folder. The next assertion shows
			// the round trip kept its content.
			Assert.Equal(ActionResult.Success, output.OutputDocument(_context, connection, output_settings, Path.Combine(_target, "a.txt"), null, null));
			Assert.Equal("a.txt", File.ReadAllText(Server.Local(folder + "/a.txt")));
		}

		[Fact]
		public void Connection_OnlyThePasswordResolvesSecurePlaceholders()
		{
			_context.SetPlaceholder("user", Server.User);
			// The third argument marks a placeholder as secure. Here only the password uses a
			// secure placeholder.
			_context.SetPlaceholder("secret", Server.Password, true);
			var action = _actions.Create<IRoutingImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["ImportFolder"].Value = Server.NewFolder();

			Assert.Equal(ActionResult.Success, action.ImportDocuments(_context, Connection(user: "{user}", password: "{secret}"), settings, None, None, _target, out _, null));
			// Now the user name resolves through a secure placeholder too. Unload drops the cached
			// session, which the session test shows is reused, so the next call has to connect
			// again and is expected to fail.
			_context.SetPlaceholder("user", Server.User, true);
			_connector.Unload(_context);
			Assert.Equal(ActionResult.Failed, action.ImportDocuments(_context, Connection(user: "{user}", password: "{secret}"), settings, None, None, _target, out _, null));
		}

		[Theory]
		[InlineData("Server")]
		[InlineData("Username")]
		[InlineData("Password")]
		public void Connection_MissingSettingIsRefused(string id)
		{
			var connection = Connection();
			// Blanking any one of Server, Username or Password must stop the action.
			connection[id].Value = "";
			var action = _actions.Create<IJobOutputDocument>();
			var settings = Define(s => action.SettingDefinitions(_context, s));

			// The document path doesn't exist. The failure asserted here is the settings message,
			// so the check on settings comes first.
			Assert.Equal(ActionResult.Failed, action.OutputDocument(_context, connection, settings, "/no/file.pdf", null, null));
			Assert.Contains(_context.UserErrors, message => message.Contains("The FTP settings have not been properly set"));
		}

		[Fact]
		public void Session_IsReusedRebuiltWhenStaleAndClosedOnUnload()
		{
			var action = _actions.Create<IRoutingImportDocuments>();
			var settings = Define(s => action.SettingDefinitions(_context, s));
			settings["ImportFolder"].Value = Server.NewFolder();
			action.ImportDocuments(_context, Connection(), settings, None, None, _target, out _, null);
			// After an import, GetOrCreateSession returns the session the connector already has
			// open.
			var session = _connector.GetOrCreateSession(_context);

			Assert.True(session.IsConnected());
			action.ImportDocuments(_context, Connection(), settings, None, None, _target, out _, null);
			Assert.Same(session, _connector.GetOrCreateSession(_context));

			// Once the cached session is disconnected, it is treated as stale and a new one is
			// built.
			session.Disconnect();
			var rebuilt = _connector.GetOrCreateSession(_context);
			Assert.NotSame(session, rebuilt);

			action.ImportDocuments(_context, Connection(), settings, None, None, _target, out _, null);
			// Unload closes the rebuilt session, so the next request makes yet another session.
			_connector.Unload(_context);
			Assert.NotSame(rebuilt, _connector.GetOrCreateSession(_context));
		}
	}
}
