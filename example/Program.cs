// A short host for the FTP connector: it does the PriraTor host's part and no more. It loads a
// connector, registers its actions, defines and fills the settings from name=value arguments,
// invokes one action (or raises one browse) and prints what came back.
// Usage: <client|service> <action> [name=value ...]; exit code 0 on success, 1 when the action
// fails, 2 for a usage error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using ClientResult = PriraTor.Connectors.Sdk.Client.ActionResult;

namespace PriraTor.Connectors.Ftp.Example
{
	public static class Program
	{
		/// <summary>
		/// Builds a dictionary from the name=value arguments, loads the chosen connector, lets it
		/// register its actions and define its connection settings, fills those settings and hands
		/// over to RunClient or RunService. Unload sits in a finally, so it runs whether the run
		/// returns or throws, but only once Load and the definitions have succeeded. An
		/// ArgumentException from inside, such as an unknown action name, prints its message and
		/// gives exit code 2; other exceptions are not caught here.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length < 2 || (args[0] != "client" && args[0] != "service"))
			{
				Console.WriteLine("Usage: <client|service> <action> [name=value ...]");
				return 2;
			}

			var values = new Dictionary<string, string>();
			// Splitting at the first '=' only keeps later '=' signs in the value, so host=a=b
			// gives host and a=b; an argument with no '=' gets an empty value, and a repeated name
			// keeps its last value.
			foreach (var pair in args.Skip(2).Select(arg => arg.Split(new[] { '=' }, 2)))
			{
				values[pair[0]] = pair.Length > 1 ? pair[1] : "";
			}
			var context = new ConsoleContext();
			var registry = new ConnectorActions();
			var connection_settings = new Settings();
			var action_settings = new Settings();
			// An absent name reads as an empty string, not null, so the Split and Directory.Exists
			// calls in RunClient get "" for it.
			string Arg(string name) => values.TryGetValue(name, out var value) ? value : "";
			// Copies only names a definition has already created, because the Settings indexer
			// throws for an unknown id, so it has effect only after SettingDefinitions; one
			// dictionary feeds both connection and action settings, so a name defined in both gets
			// the same value in each.
			void Fill(Settings settings)
			{
				foreach (var pair in values.Where(pair => settings.Contains(pair.Key)))
				{
					settings[pair.Key].Value = pair.Value;
				}
			}

			try
			{
				if (args[0] == "client")
				{
					var connector = new Client.Connector();
					connector.Load(context);
					// Registration must come before RunClient, whose registry.Create throws
					// KeyNotFoundException for an interface that was never registered.
					connector.RegisterActions(context, registry);
					connector.SettingDefinitions(context, connection_settings);
					Fill(connection_settings);
					try
					{
						return RunClient(args[1], Arg, context, registry, connection_settings, action_settings, Fill);
					}
					finally
					{
						connector.Unload(context);
					}
				}

				var service = new Service.Connector();
				service.Load(context);
				service.RegisterActions(context, registry);
				service.SettingDefinitions(context, connection_settings);
				Fill(connection_settings);
				try
				{
					return RunService(args[1], Arg, context, registry, service, connection_settings, action_settings, Fill);
				}
				finally
				{
					service.Unload(context);
				}
			}
			catch (ArgumentException e)
			{
				Console.WriteLine(e.Message);
				return 2;
			}
		}

		static int RunClient(string verb, Func<string, string> arg, ConsoleContext context, ConnectorActions registry, Settings connection, Settings settings, Action<Settings> fill)
		{
			// browse takes the action name from the action argument (browse action=output-document
			// creates the output action), browse-field always uses upload-document, and any other
			// verb is the action name itself.
			var action_name = verb == "browse" ? arg("action") : verb == "browse-field" ? "upload-document" : verb;
			object action;
			switch (action_name)
			{
				case "import-document": action = registry.Create<IJobImportDocument>(); break;
				case "import-documents": action = registry.Create<IJobImportDocuments>(); break;
				// IRoutingImportDocuments extends IJobImportDocuments, so the type switch below
				// runs it through the IJobImportDocuments case; routing-output likewise goes
				// through IJobOutputDocument.
				case "routing-import": action = registry.Create<IRoutingImportDocuments>(); break;
				case "output-document": action = registry.Create<IJobOutputDocument>(); break;
				case "routing-output": action = registry.Create<IRoutingOutputDocument>(); break;
				case "upload-document": action = registry.Create<IUploadDocument>(); break;
				default: throw new ArgumentException($"Unknown client action '{action_name}'");
			}

			// Both are '|'-separated lists with empty pieces dropped: files=a.txt||b.txt gives two
			// names, and an absent argument gives an empty array.
			var files = arg("files").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			var delete = arg("delete").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			var fields = new FieldSet();
			var result = ClientResult.Success;
			// Only the two import cases set path, so for other actions the returned-path line is
			// not printed.
			var path = "";
			switch (action)
			{
				case IJobImportDocument import:
					import.SettingDefinitions(context, settings);
					fill(settings);
					if (verb != "browse") result = import.ImportDocument(context, connection, settings, files, delete, arg("target"), out path, null);
					break;
				case IJobImportDocuments import:
					import.SettingDefinitions(context, settings);
					fill(settings);
					if (verb != "browse") result = import.ImportDocuments(context, connection, settings, files, delete, arg("target"), out path, null);
					break;
				case IJobOutputDocument output:
					output.SettingDefinitions(context, settings);
					fill(settings);
					if (verb != "browse") result = output.OutputDocument(context, connection, settings, arg("document"), null, null);
					break;
				case IUploadDocument upload:
					upload.SettingDefinitions(context, settings);
					fill(settings);
					// The builtin fields must be defined before SetValue, which throws
					// KeyNotFoundException when the connector defined no Folder field.
					upload.GetBuiltinUploadFields(context, connection, settings, fields);
					fields.SetValue("Folder", arg("Folder"));
					if (verb == "browse-field")
					{
						var value = arg("Folder");
						// The connector may replace value through ref; the printed Folder is what
						// it left, while the field set keeps the argument's value.
						result = upload.BrowseStaticFieldValue(context, connection, settings, fields, "Folder", ref value);
						Console.WriteLine($"Folder: {value}");
					}
					else if (verb != "browse")
					{
						result = upload.UploadDocument(context, connection, settings, fields, arg("document"), arg("index"), null, null);
					}
					break;
			}

			if (verb == "browse")
			{
				// Raises SettingBrowsing for the named action setting after the definitions and
				// fill above; a cancelling handler gives null, and so does a browse with no
				// handler or one that sets no NewValue, so each prints Browse cancelled and exits
				// 1, while an undefined setting name throws KeyNotFoundException.
				var value = settings.Browse(arg("setting"), context, connection);
				Console.WriteLine(value == null ? "Browse cancelled" : $"New value: {value}");
				return value == null ? 1 : 0;
			}

			Console.WriteLine($"Result: {result}");
			if (!string.IsNullOrEmpty(path)) Console.WriteLine($"Returned document path: {path}");
			// Lists what the action left in the target folder; with no target argument
			// Directory.Exists("") is false and nothing is listed.
			if (Directory.Exists(arg("target")))
			{
				foreach (var file in Directory.GetFiles(arg("target"))) Console.WriteLine($"File: {file}");
			}
			return result == ClientResult.Success ? 0 : 1;
		}

		/// <summary>
		/// Each verb gets a new, empty ClientAuthorisation, and the async calls are blocked on with
		/// Result or Wait, so a faulted task surfaces as an AggregateException, which Main does not
		/// catch.
		/// </summary>
		static int RunService(string verb, Func<string, string> arg, ConsoleContext context, ConnectorActions registry, Service.Connector connector, Settings connection, Settings settings, Action<Settings> fill)
		{
			var authorisation = new ClientAuthorisation();
			ActionResult result;
			switch (verb)
			{
				case "check-auth":
					result = connector.CheckUserAuth(context, connection, authorisation);
					break;
				case "get-node":
				case "get-children":
					var browse = registry.Create<IBrowse>();
					browse.SettingDefinitions(context, settings);
					fill(settings);
					if (verb == "get-node")
					{
						var node = browse.GetNodeAsync(context, connection, authorisation, settings, arg("node"), CancellationToken.None).Result;
						if (node.Node != null) PrintNode(node.Node);
						result = node;
					}
					else
					{
						var children = browse.GetChildrenAsync(context, connection, authorisation, settings, arg("node"), CancellationToken.None).Result;
						// A null Children list prints nothing rather than throwing.
						foreach (var child in children.Children ?? Enumerable.Empty<Sdk.Service.Actions.Browse.BrowseNode>()) PrintNode(child);
						result = children;
					}
					break;
				case "download":
					var download = registry.Create<IDownload>();
					// This branch does not call fill, so the download settings keep their defined
					// defaults and the arguments reach only the connection settings.
					download.SettingDefinitions(context, settings);
					var content = download.GetContentStreamAsync(context, connection, authorisation, settings, arg("node"), CancellationToken.None).Result;
					if (content.ContentStream != null)
					{
						// Both streams close when the block ends; File.Create overwrites an
						// existing out file, and a missing out argument makes it throw
						// ArgumentException, which Main reports with exit code 2.
						using (var stream = content.ContentStream)
						using (var target = File.Create(arg("out")))
						{
							stream.CopyTo(target);
						}
						Console.WriteLine($"File name: {content.FileName}, length: {content.ContentLength}, written to: {arg("out")}");
					}
					result = content;
					break;
				case "upload":
					var upload = registry.Create<IUpload>();
					upload.SettingDefinitions(context, settings);
					fill(settings);
					var fields = new FieldSet();
					upload.GetBuiltinUploadFieldsAsync(context, connection, authorisation, settings, fields, CancellationToken.None).Wait();
					fields.SetValue("Folder", arg("Folder"));
					result = upload.UploadDocumentAsync(context, connection, authorisation, settings, fields, arg("document"), arg("index"), null, CancellationToken.None).Result;
					break;
				default:
					throw new ArgumentException($"Unknown service action '{verb}'");
			}

			Console.WriteLine($"Result: {result.Status}" + (string.IsNullOrEmpty(result.Message) ? "" : $" - {result.Message}"));
			return result.Status == StatusCodes.Success ? 0 : 1;
		}

		static void PrintNode(Sdk.Service.Actions.Browse.BrowseNode node)
		{
			Console.WriteLine($"Node: {node.Id} ({node.Name}) container={node.IsContainer} selectable={node.CanSelect}");
		}
	}
}
