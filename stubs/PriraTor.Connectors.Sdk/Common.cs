// Stand-in for the host SDK PriraTor.Connectors.Sdk (the maker's, not served): the helpers the
// connector calls, each doing its real work.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Common
{
	public enum ByteFormats { Bytes, KiloBytes, MegaBytes, GigaBytes }

	public static class AsyncUtil
	{
		/// <summary>
		/// Runs the work and returns its result. On a thread that runs a message loop the work
		/// runs on another thread while the loop keeps serving the UI.
		/// </summary>
		public static T DoWork<T>(Func<T> work)
		{
			if (!Application.MessageLoop)
			{
				return work();
			}

			var task = Task.Run(work);
			while (!task.Wait(20))
			{
				Application.DoEvents();
			}
			return task.GetAwaiter().GetResult();
		}
	}

	public static class ArrayUtil
	{
		public static int Length<T>(T[] array) => array?.Length ?? 0;

		public static void Append<T>(ref T[] array, T item)
		{
			var length = Length(array);
			Array.Resize(ref array, length + 1);
			array[length] = item;
		}
	}

	public static class CommonExtensions
	{
		public static string NonNull(this string value) => value ?? "";

		public static IEnumerable<T> NonNull<T>(this IEnumerable<T> values) => values ?? Enumerable.Empty<T>();
	}

	public static class FileSystemUtil
	{
		public static string RemoveInvalidNameCharacters(string name, IContextBase logger, LogLevel level)
		{
			var valid = new string(name.Where(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0).ToArray());
			if (valid != name)
			{
				logger.LogDebugMessage(level, $"Removed invalid characters from file name '{name}'");
			}
			return valid;
		}

		/// <summary>
		/// True when the name matches one of the '|'-separated '*'/'?' patterns; "*.*" matches
		/// every name and an empty list matches none.
		/// </summary>
		public static bool FilenameMatchesWildcard(string name, string wildcards, bool ignore_case)
		{
			foreach (var wildcard in (wildcards ?? "").Split('|').Select(w => w.Trim()).Where(w => w.Length > 0))
			{
				var pattern = "^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
				if (wildcard == "*.*" || Regex.IsMatch(name, pattern, ignore_case ? RegexOptions.IgnoreCase : RegexOptions.None))
				{
					return true;
				}
			}
			return false;
		}

		public static string GenerateTempFilePath(string folder, string extension) => Path.Combine(folder, Guid.NewGuid().ToString("N") + extension);

		/// <summary>
		/// Removes the stream's file now; the open stream keeps working and the data is gone once
		/// it closes.
		/// </summary>
		public static void SetStreamToBeDeletedOnClose(IContextBase logger, FileStream stream)
		{
			try
			{
				File.Delete(stream.Name);
			}
			catch (Exception exception)
			{
				logger.LogException(LogLevel.Warning, exception, false);
			}
		}
	}

	public static class CommonFunctions
	{
		static readonly string[] Units = { "bytes", "KB", "MB", "GB" };

		public static string FormatByteValue(long value, ByteFormats format, string number_format, string zero_format)
		{
			var scaled = value / Math.Pow(1024, (int)format);
			return (value == 0 ? 0.0.ToString(zero_format) : scaled.ToString(number_format)) + " " + Units[(int)format];
		}

		public static string FormatFileSize(long size)
		{
			var format = ByteFormats.Bytes;
			while (format < ByteFormats.GigaBytes && Math.Abs(size) >= Math.Pow(1024, (int)format + 1))
			{
				format++;
			}
			return FormatByteValue(size, format, format == ByteFormats.Bytes ? "0" : "0.0", "0");
		}

		/// <summary>
		/// The first free name made from the path and the suffix format, e.g. name(1).ext.
		/// </summary>
		public static string AddNumericSuffix(string path, string suffix_format)
		{
			var folder = Path.GetDirectoryName(path);
			var name = Path.GetFileNameWithoutExtension(path);
			var extension = Path.GetExtension(path);
			for (var i = 1; ; i++)
			{
				var candidate = Path.Combine(folder, name + string.Format(CultureInfo.InvariantCulture, suffix_format, i) + extension);
				if (!File.Exists(candidate))
				{
					return candidate;
				}
			}
		}

		/// <summary>
		/// There are no shell icons on this system, so no icon is bound to any extension.
		/// </summary>
		public static Icon GetSystemIcon(string extension, bool large_icon) => null;
	}
}

namespace PriraTor.Connectors.Sdk.Extensions
{
	public static class SettingExtensions
	{
		public static int ValueAsInt32(this ISetting setting, int default_value) => int.TryParse(setting.Value, out var value) ? value : default_value;
	}
}
