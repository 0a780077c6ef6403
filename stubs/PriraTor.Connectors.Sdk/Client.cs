// Stand-in for the host SDK PriraTor.Connectors.Sdk (the maker's, not served): the client
// (desktop) side, with only the members the connector calls or implements.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
	public enum ActionResult { Success, Failed, Fail = Failed, Cancelled, ERROR, ErrorRetryLater }

	public interface ISetting
	{
		string Id { get; }
		string Value { get; set; }
		bool Checked { get; }
		bool Visible { get; set; }
	}

	public class ReplacePlaceholderOptions
	{
		public bool IncludeSecurePlaceholders { get; set; }
	}

	public interface IProgressItem : IDisposable
	{
		int StatusMax { get; set; }

		void Update(string message, int status_value);

		void Complete(string message);
	}

	public interface IProgressItems
	{
		IProgressItem CreateItem(string title, string message, int status_max, int status_value, IWin32Window owner);
	}

	public interface IContext : IContextBase
	{
		IWin32Window OwnerWindow { get; }
		IProgressItems ProgressItems { get; }

		string ReplacePlaceholders(string text, ReplacePlaceholderOptions options = null);

		void LogUserErrorMessage(string message);
	}

	public interface IConnector
	{
		string Id { get; }
		string DisplayName { get; }
		string Description { get; }
		string DocumentationPath { get; }

		void RegisterActions(IContext context, IConnectorActions actions);

		bool SettingDefinitions(IContext context, ISettings connection_settings);

		ActionResult Heartbeat(IContext context);

		ActionResult Load(IContext context);

		ActionResult Unload(IContext context);
	}
}

namespace PriraTor.Connectors.Sdk.Client.Actions
{
	public interface IJobImportDocument
	{
		bool SettingDefinitions(IContext context, ISettings import_document_settings);

		ActionResult ImportDocument(IContext context, ISettings connection_settings, ISettings import_document_settings, IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references);
	}

	public interface IJobImportDocuments
	{
		bool SettingDefinitions(IContext context, ISettings import_documents_settings);

		ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings, IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references);
	}

	public interface IRoutingImportDocuments : IJobImportDocuments { }

	public interface IJobOutputDocument
	{
		bool SettingDefinitions(IContext context, ISettings output_settings);

		ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings, string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
	}

	public interface IRoutingOutputDocument : IJobOutputDocument { }

	public interface IUploadDocument
	{
		bool SettingDefinitions(IContext context, ISettings upload_settings);

		ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, Upload.IFieldSetDefinition upload_field_set);

		ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields);

		ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value);

		ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
	}
}

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
	public interface IFieldSetDefinition
	{
		string[] AvailableFieldTypes { get; set; }
		bool AllowArbitraryFieldNameEntry { get; set; }

		void AddField(string name, string default_value, bool required, string[] field_types, string field_type);
	}
}

namespace PriraTor.Connectors.Sdk.Client.Tools
{
	public enum WindowStartupLocation { CenterParent, CenterScreen }

	public static class DialogHelper
	{
		/// <summary>
		/// Shows the form modally over the owner. The position kept in position_setting (when one
		/// is given) is restored first and stored again after; a false result from setup shows no
		/// dialog and answers Cancel.
		/// </summary>
		public static DialogResult ShowDialog(IContext context, Form form, ISetting position_setting, IWin32Window owner, WindowStartupLocation startup_location, Size initial_size, Func<bool> setup)
		{
			if (!initial_size.IsEmpty)
			{
				form.Size = initial_size;
			}

			var bounds = (position_setting?.Value ?? "").Split(',')
				.Select(part => int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null).ToArray();
			if (bounds.Length == 4 && bounds.All(value => value.HasValue))
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Bounds = new Rectangle(bounds[0].Value, bounds[1].Value, bounds[2].Value, bounds[3].Value);
			}
			else
			{
				form.StartPosition = startup_location == WindowStartupLocation.CenterParent && owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
			}

			if (setup != null && !setup())
			{
				context.LogDebugMessage(LogLevel.Debug, "Dialog setup failed, the dialog is not shown");
				return DialogResult.Cancel;
			}

			var result = form.ShowDialog(owner);

			if (position_setting != null)
			{
				var kept = form.Bounds;
				position_setting.Value = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", kept.X, kept.Y, kept.Width, kept.Height);
			}

			return result;
		}
	}
}
