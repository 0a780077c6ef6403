// Stand-in for the host SDK PriraTor.Connectors.Sdk (the maker's, not served): the core types
// that both connectors use, with only the members the connector calls or implements.
using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Core
{
	public enum LogLevel { Error, Warning, Workflow, Diagnostic, Debug, Verbose, Fine, Trace }

	public enum ConnectorTextBoxValidations { None, Numeric, Integer }

	public enum TextBoxValidations { None, PositiveInteger }

	public enum ConnectorEditModes { Normal, ReadOnly }

	public enum ConnectorBrowseButtons { None }

	public interface IContextBase
	{
		void LogDebugMessage(LogLevel level, string message);

		void LogException(LogLevel level, Exception exception, bool include_stack_trace = true);
	}

	public class SettingBrowsingEventArgs : EventArgs
	{
		public Client.IContext Context { get; set; }
		public ISettings ConnectionSettings { get; set; }
		public ISettings ActionSettings { get; set; }
		public Client.ISetting CurrentSetting { get; set; }
		public string NewValue { get; set; }
		public bool Cancel { get; set; }
	}

	/// <summary>
	/// A settings collection; both the client and the service connectors define theirs here.
	/// </summary>
	public interface ISettings
	{
		Client.ISetting this[string id] { get; }

		event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

		void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation, string default_value = "");

		void AddTextSetting(string id, string name, string description, TextBoxValidations validation, string default_value);

		void AddPasswordSetting(string id, string name, string description, string default_value = "");

		void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value, IEnumerable<string> items, string hint = "");

		void AddListSetting(string id, string name, string description, string default_value, IEnumerable<string> items);

		void AddCheckBoxSetting(string id, string name, string description, string checked_value = "true", string unchecked_value = "false", bool default_checked = false);

		void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons buttons, ConnectorEditModes edit_mode);
	}

	public interface IConnectorActions
	{
		void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : class, TInterface;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActionDescriptorAttribute : Attribute
	{
		public ActionDescriptorAttribute(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }
		public string Name { get; }
		public string Description { get; set; }
	}

	public interface IDocumentReferenceCollection { }

	public interface IDocumentInfo { }

	public interface IField
	{
		string Value { get; }
	}

	public interface IFieldSet
	{
		IReadOnlyDictionary<string, IField> Fields { get; }
	}

	public interface ICustomFields { }
}
