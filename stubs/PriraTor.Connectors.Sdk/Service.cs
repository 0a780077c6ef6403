// Stand-in for the host SDK PriraTor.Connectors.Sdk (the maker's, not served): the service
// (server) side, with only the members the connector calls or implements.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service.Actions.Browse;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Sdk.Service
{
	public interface IContext : IContextBase { }

	public enum StatusCodes { Success, Failure, AuthorisationRequired, StatusCode_Error, StatusCode_Success = Success, StatusCode_Failure = Failure }

	public class ActionResult
	{
		public ActionResult() { }

		public ActionResult(StatusCodes status, string message = null)
		{
			Status = status;
			Message = message;
		}

		public StatusCodes Status { get; set; }
		public string Message { get; set; }
	}

	public interface IConnector
	{
		string Id { get; }
		string DisplayName { get; }
		string Description { get; }

		void RegisterActions(IContext context, IConnectorActions actions);

		bool SettingDefinitions(IContext context, ISettings connection_settings);

		bool Heartbeat(IContext context);

		bool InteractiveAuthorisationParameters(IContext context, ISettings connection_settings, InteractiveAuthorisationParameters authorisation_parameters);

		ActionResult CheckUserAuth(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation);

		bool Load(IContext context);

		bool Unload(IContext context);
	}
}

namespace PriraTor.Connectors.Sdk.Service.Authorisation
{
	public class ClientAuthorisation { }

	public enum InteractiveAuthorisationTypes { None }

	public class InteractiveAuthorisationParameters
	{
		public InteractiveAuthorisationTypes Type { get; set; }
	}
}

namespace PriraTor.Connectors.Sdk.Service.Actions
{
	public interface IBrowse
	{
		bool SettingDefinitions(IContext context, ISettings browse_settings);

		Task<GetNodeResult> GetNodeAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token);

		Task<GetChildrenResult> GetChildrenAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token);
	}

	public static class Download
	{
		public class GetContentStreamResult : ActionResult
		{
			public GetContentStreamResult() { }

			public GetContentStreamResult(StatusCodes status, string message) : base(status, message) { }

			public string FileName { get; set; }
			public Stream ContentStream { get; set; }
			public long ContentLength { get; set; }
		}
	}

	public interface IDownload
	{
		bool SettingDefinitions(IContext context, ISettings download_settings);

		Task<Download.GetContentStreamResult> GetContentStreamAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings download_settings, string node_id, CancellationToken cancellation_token);
	}

	public interface IUpload
	{
		bool SettingDefinitions(IContext context, ISettings upload_settings);

		Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, Upload.IFieldSetDefinition upload_field_set, CancellationToken cancellation_token);

		Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token);

		Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token);
	}
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Browse
{
	public class BrowseNode
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool IsContainer { get; set; }
		public bool HasChildren { get; set; }
		public bool CanSelect { get; set; }
	}

	public class GetNodeResult : ActionResult
	{
		public GetNodeResult(StatusCodes status, string message) : base(status, message) { }

		public GetNodeResult(StatusCodes status, BrowseNode node) : base(status) { Node = node; }

		public BrowseNode Node { get; }
	}

	public class GetChildrenResult : ActionResult
	{
		public GetChildrenResult(StatusCodes status, string message) : base(status, message) { }

		public GetChildrenResult(StatusCodes status, IEnumerable<BrowseNode> children) : base(status) { Children = children; }

		public IEnumerable<BrowseNode> Children { get; }
	}
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Upload
{
	public enum ValueRequiredTypes { Static }

	public interface IFieldSetDefinition
	{
		void AddField(string name, string default_value, bool required, string[] field_types, string field_type, int minimum_length, int maximum_length, ValueRequiredTypes value_required);
	}
}
