// Stand-in for the PriraTor host's plain parts (the maker's, not served), shared by the example
// and the tests: a settings collection, a console context, an action registry and a field set.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Host
{
	public class Setting : ISetting
	{
		public Setting(string id, string value, string checked_value)
		{
			Id = id;
			Value = value;
			CheckedValue = checked_value;
		}

		public string Id { get; }
		public string Value { get; set; }
		public string CheckedValue { get; }
		public bool Checked => Value == CheckedValue;
		public bool Visible { get; set; } = true;
	}

	public class Settings : ISettings
	{
		readonly Dictionary<string, Setting> _settings = new Dictionary<string, Setting>();

		public ISetting this[string id] => _settings.TryGetValue(id, out var setting) ? setting : throw new KeyNotFoundException($"No setting '{id}' is defined");

		public bool Contains(string id) => _settings.ContainsKey(id);

		public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

		void Add(string id, string value, string checked_value = null) => _settings[id] = new Setting(id, value, checked_value);

		public void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation, string default_value = "") => Add(id, default_value);

		public void AddTextSetting(string id, string name, string description, TextBoxValidations validation, string default_value) => Add(id, default_value);

		public void AddPasswordSetting(string id, string name, string description, string default_value = "") => Add(id, default_value);

		public void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value, IEnumerable<string> items, string hint = "") => Add(id, default_value);

		public void AddListSetting(string id, string name, string description, string default_value, IEnumerable<string> items) => Add(id, default_value);

		public void AddCheckBoxSetting(string id, string name, string description, string checked_value = "true", string unchecked_value = "false", bool default_checked = false) => Add(id, default_checked ? checked_value : unchecked_value, checked_value);

		public void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons buttons, ConnectorEditModes edit_mode) => Add(id, "");

		/// <summary>
		/// Raises SettingBrowsing for one setting, as the host's browse button does; the new value
		/// is taken unless the handler cancelled, and null is returned then.
		/// </summary>
		public string Browse(string id, Client.IContext context, ISettings connection_settings)
		{
			var e = new SettingBrowsingEventArgs { Context = context, ConnectionSettings = connection_settings, ActionSettings = this, CurrentSetting = this[id] };
			SettingBrowsing?.Invoke(this, e);
			if (e.Cancel)
			{
				return null;
			}
			return this[id].Value = e.NewValue;
		}
	}

	/// <summary>
	/// Writes messages, exceptions and progress to the console; ReplacePlaceholders fills {name}
	/// from the placeholder table, secure entries only when asked to.
	/// </summary>
	public class ConsoleContext : Client.IContext, Service.IContext, IProgressItems
	{
		readonly Dictionary<string, (string Value, bool Secure)> _placeholders = new Dictionary<string, (string, bool)>();

		public List<string> UserErrors { get; } = new List<string>();
		public IWin32Window OwnerWindow { get; set; }
		public IProgressItems ProgressItems => this;

		public void SetPlaceholder(string name, string value, bool secure = false) => _placeholders[name] = (value, secure);

		public string ReplacePlaceholders(string text, ReplacePlaceholderOptions options = null)
		{
			return text == null ? null : Regex.Replace(text, @"\{([^{}]+)\}", match =>
				_placeholders.TryGetValue(match.Groups[1].Value, out var entry) && (!entry.Secure || options?.IncludeSecurePlaceholders == true) ? entry.Value : match.Value);
		}

		public void LogDebugMessage(LogLevel level, string message) => Console.WriteLine($"[{level}] {message}");

		public void LogException(LogLevel level, Exception exception, bool include_stack_trace = true)
		{
			Console.WriteLine($"[{level}] {exception.GetType().Name}: {exception.Message}" + (include_stack_trace ? Environment.NewLine + exception.StackTrace : ""));
		}

		public void LogUserErrorMessage(string message)
		{
			UserErrors.Add(message);
			Console.WriteLine($"[User] {message}");
		}

		public IProgressItem CreateItem(string title, string message, int status_max, int status_value, IWin32Window owner) => new ConsoleProgressItem(title, status_max);

		class ConsoleProgressItem : IProgressItem
		{
			readonly string _title;

			public ConsoleProgressItem(string title, int status_max)
			{
				_title = title;
				StatusMax = status_max;
			}

			public int StatusMax { get; set; }

			public void Update(string message, int status_value) => Console.WriteLine($"[Progress] {_title}: {message} ({status_value}/{StatusMax})");

			public void Complete(string message) => Console.WriteLine($"[Progress] {_title}: {message} (done)");

			public void Dispose() { }
		}
	}

	/// <summary>
	/// The host's action registry: the connector registers a factory for each action interface.
	/// </summary>
	public class ConnectorActions : IConnectorActions
	{
		readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

		public void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : class, TInterface => _factories[typeof(TInterface)] = factory;

		public TInterface Create<TInterface>() => (TInterface)_factories[typeof(TInterface)]();
	}

	public class FieldSet : IFieldSet, Client.Actions.Upload.IFieldSetDefinition, Service.Actions.Upload.IFieldSetDefinition
	{
		readonly Dictionary<string, IField> _fields = new Dictionary<string, IField>();

		public IReadOnlyDictionary<string, IField> Fields => _fields;
		public string[] AvailableFieldTypes { get; set; }
		public bool AllowArbitraryFieldNameEntry { get; set; }

		public void AddField(string name, string default_value, bool required, string[] field_types, string field_type) => _fields[name] = new Field { Value = default_value };

		public void AddField(string name, string default_value, bool required, string[] field_types, string field_type, int minimum_length, int maximum_length, Service.Actions.Upload.ValueRequiredTypes value_required) => AddField(name, default_value, required, field_types, field_type);

		public void SetValue(string name, string value) => ((Field)_fields[name]).Value = value;

		class Field : IField
		{
			public string Value { get; set; }
		}
	}
}
