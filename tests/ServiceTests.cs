/*
 * Runs the FTP connector end to end against the local test server that the Server helper prepares.
 * The constructor registers the connector's actions once, and every test then takes its browse,
 * download or upload action from that registry. Connection settings start from the connector's own
 * setting definitions, and Server.Connection then fills in address, port and credentials, so those
 * setting names must exist among the definitions. Browse and upload settings are built the same
 * way from each action's SettingDefinitions. Async results are read with Result or Wait, so each
 * test blocks until the action finishes.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Browse;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using Xunit;

namespace PriraTor.Connectors.Ftp.Tests
{
	public class ServiceTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own context, registry
		/// and connector.
		/// </summary>
		readonly ConsoleContext _context = new ConsoleContext();
		readonly ConnectorActions _actions = new ConnectorActions();
		readonly Service.Connector _connector = new Service.Connector();

		public ServiceTests()
		{
			// Every helper below calls _actions.Create, so registration has to happen here first.
			_connector.RegisterActions(_context, _actions);
		}

		/// <summary>
		/// The defaults give a good plain-FTP login on port 2121, and tests override only the port
		/// or password to cause a failure.
		/// </summary>
		Settings Connection(string security = "None", int port = 2121, string password = Server.Password) =>
			Server.Connection(settings => _connector.SettingDefinitions(_context, settings), security, port, Server.User, password);

		[Fact]
		public void CheckUserAuth_GoodLoginSucceeds()
		{
			Assert.Equal(StatusCodes.Success, _connector.CheckUserAuth(_context, Connection(), new ClientAuthorisation()).Status);
		}

		/// <summary>
		/// The cases are a refused login, a port expected to refuse the connection, and a name
		/// under the reserved .invalid domain, which never resolves. Each failure message is
		/// compared exactly.
		/// </summary>
		[Theory]
		[InlineData("127.0.0.1", 2121, "wrong", "Invalid login or password.")]
		[InlineData("127.0.0.1", 2199, Server.Password, "Connect Rejected (or failed for some other reason).")]
		[InlineData("no-such-host.invalid", 2121, Server.Password, "DNS lookup failed")]
		public void CheckUserAuth_FailureGivesTheReason(string host, int port, string password, string reason)
		{
			var settings = Connection(port: port, password: password);
			settings["Server"].Value = host;

			var result = _connector.CheckUserAuth(_context, settings, new ClientAuthorisation());

			Assert.Equal(StatusCodes.Failure, result.Status);
			Assert.Equal(reason, result.Message);
		}

		/// <summary>
		/// An empty RootPath is the default, and the GetNode test expects browsing to start at '/'
		/// in that case.
		/// </summary>
		Settings Browse(string browse_type, string root_path = "")
		{
			var settings = new Settings();
			_actions.Create<IBrowse>().SettingDefinitions(_context, settings);
			settings["BrowseType"].Value = browse_type;
			settings["RootPath"].Value = root_path;
			return settings;
		}

		/// <summary>
		/// Each child becomes "id kind selectability" so that a whole listing compares as strings.
		/// For example, folder sub under /t1a2b3c4d listed as Folders gives "/t1a2b3c4d/sub folder
		/// selectable". A non-success result fails the assertion here.
		/// </summary>
		IEnumerable<string> Children(string browse_type, string node_id)
		{
			var result = _actions.Create<IBrowse>().GetChildrenAsync(_context, Connection(), new ClientAuthorisation(), Browse(browse_type), node_id, CancellationToken.None).Result;
			Assert.Equal(StatusCodes.Success, result.Status);
			return result.Children.Select(node => $"{node.Id} {(node.IsContainer ? "folder" : "file")} {(node.CanSelect ? "selectable" : "fixed")}");
		}

		BrowseNode Node(string node_id, string browse_type = "Folders", string root_path = "") =>
			_actions.Create<IBrowse>().GetNodeAsync(_context, Connection(), new ClientAuthorisation(), Browse(browse_type, root_path), node_id, CancellationToken.None).Result.Node;

		[Fact]
		public void GetChildren_ListsWhatTheBrowseTypeAllows()
		{
			var folder = Server.NewFolder("sub/x.txt", "a.txt");

			// Under Files, a folder is listed but fixed, so it can be opened but not chosen. Under
			// Folders, files are left out. OrderBy is used where files and folders mix, so the
			// comparison does not depend on the order the listing returns.
			Assert.Equal(new[] { $"{folder}/a.txt file selectable", $"{folder}/sub folder fixed" }, Children("Files", folder).OrderBy(n => n));
			Assert.Equal(new[] { $"{folder}/sub folder selectable" }, Children("Folders", folder));
			Assert.Equal(new[] { $"{folder}/a.txt file selectable", $"{folder}/sub folder selectable" }, Children("Files and Folders", folder).OrderBy(n => n));
		}

		[Fact]
		public void GetNode_FindsTopLevelAndNestedNodesAndStartsAtPath()
		{
			var folder = Server.NewFolder("sub/x.txt");

			// The name is the id without its leading slash, e.g. "/t1a2b3c4d" gives "t1a2b3c4d",
			// because the test folder sits directly under the root.
			Assert.Equal((folder, folder.Substring(1), true), (Node(folder).Id, Node(folder).Name, Node(folder).IsContainer));
			Assert.Equal(folder + "/sub", Node(folder + "/sub").Id);
			Assert.False(Node(folder + "/sub/x.txt", "Files and Folders").IsContainer);
			// An empty node id resolves to RootPath when one is set, and to "/" otherwise.
			Assert.Equal(folder + "/sub", Node("", root_path: folder + "/sub").Id);
			Assert.Equal("/", Node("").Id);
		}

		[Theory]
		[InlineData("", "Browse type must not be blank")]
		[InlineData("Everything", "Browse type 'Everything' is not supported")]
		public void Browse_BlankOrUnknownTypeFails(string browse_type, string message)
		{
			var browse = _actions.Create<IBrowse>();
			var node = browse.GetNodeAsync(_context, Connection(), new ClientAuthorisation(), Browse(browse_type), "/", CancellationToken.None).Result;
			var children = browse.GetChildrenAsync(_context, Connection(), new ClientAuthorisation(), Browse(browse_type), "/", CancellationToken.None).Result;

			// Both GetNode and GetChildren must report a bad browse type with the same failure
			// message.
			Assert.Equal((StatusCodes.Failure, message), (node.Status, node.Message));
			Assert.Equal((StatusCodes.Failure, message), (children.Status, children.Message));
		}

		[Fact]
		public void Browse_FailedConnectionAsksForAuthorisation()
		{
			// In browse, a wrong password gives AuthorisationRequired, whereas CheckUserAuth
			// reports Failure with a reason.
			var result = _actions.Create<IBrowse>().GetChildrenAsync(_context, Connection(password: "wrong"), new ClientAuthorisation(), Browse("Files"), "/", CancellationToken.None).Result;

			Assert.Equal(StatusCodes.AuthorisationRequired, result.Status);
		}

		[Fact]
		public void Download_GivesTheFileBytesNameAndLength()
		{
			var folder = Server.NewFolder("sub/report.pdf");

			// The 14 expected below comes from Server.NewFolder, which writes each file's relative
			// name as its content: "sub/report.pdf" is 14 characters. Disposing the reader also
			// disposes ContentStream.
			var result = _actions.Create<IDownload>().GetContentStreamAsync(_context, Connection(), new ClientAuthorisation(), new Settings(), folder + "/sub/report.pdf", CancellationToken.None).Result;

			using (var reader = new StreamReader(result.ContentStream))
			{
				Assert.Equal((StatusCodes.Success, "report.pdf", 14L), (result.Status, result.FileName, result.ContentLength));
				Assert.Equal("sub/report.pdf", reader.ReadToEnd());
			}
		}

		[Theory]
		[InlineData("/missing.pdf")]
		[InlineData("no-slash.pdf")]
		public void Download_MissingFileOrNodeWithoutSlashFails(string node_id)
		{
			// A node id without a leading slash must fail like a missing file, and neither case
			// may hand back a stream.
			var result = _actions.Create<IDownload>().GetContentStreamAsync(_context, Connection(), new ClientAuthorisation(), new Settings(), node_id, CancellationToken.None).Result;

			Assert.Equal(StatusCodes.Failure, result.Status);
			Assert.Null(result.ContentStream);
		}

		/// <summary>
		/// Follows the upload order: define settings, fill the built-in fields into a fresh
		/// FieldSet, set Folder, then upload with no document references. Wait makes the built-in
		/// fields complete before SetValue runs.
		/// </summary>
		Task<ActionResult> Upload(string store, string use_temporary_extension, string folder, string document, string index)
		{
			var upload = _actions.Create<IUpload>();
			var settings = new Settings();
			upload.SettingDefinitions(_context, settings);
			settings["store"].Value = store;
			settings["UseTemporaryExtension"].Value = use_temporary_extension;
			var fields = new FieldSet();
			upload.GetBuiltinUploadFieldsAsync(_context, Connection(), new ClientAuthorisation(), settings, fields, CancellationToken.None).Wait();
			fields.SetValue("Folder", folder);
			return upload.UploadDocumentAsync(_context, Connection(), new ClientAuthorisation(), settings, fields, document, index, null, CancellationToken.None);
		}

		[Theory]
		[InlineData("Document and Index File", "true", "doc.pdf|doc.xml")]
		[InlineData("Document Only", "true", "doc.pdf")]
		[InlineData("Index File Only", "false", "doc.xml")]
		public void Upload_StoresTheChosenFilesCreatingTheFolder(string store, string use_temporary_extension, string expected)
		{
			// The seeded files are the local sources. The target new/up does not exist yet, so
			// success shows the upload creates nested folders.
			var folder = Server.NewFolder("local/doc.pdf", "local/doc.xml");

			var result = Upload(store, use_temporary_extension, folder + "/new/up", Server.Local(folder + "/local/doc.pdf"), Server.Local(folder + "/local/doc.xml")).Result;

			Assert.Equal(StatusCodes.Success, result.Status);
			// Server.List returns every entry, sorted, so a leftover temporary file would make the
			// lists differ.
			Assert.Equal(expected.Split('|'), Server.List(folder + "/new/up"));
		}

		[Fact]
		public void Upload_MissingLocalFileFails()
		{
			// The index path is empty because only the document is stored, and the message quotes
			// the local path exactly as given.
			var result = Upload("Document Only", "false", "/up", "/no/such/doc.pdf", "").Result;

			Assert.Equal((StatusCodes.Failure, "Upload file '/no/such/doc.pdf' does not exist"), (result.Status, result.Message));
		}
	}
}
