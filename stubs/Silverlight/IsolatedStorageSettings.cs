// Stand-in for the Silverlight runtime: IsolatedStorageSettings, the application's settings kept in a file across runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
	/// <summary>
	/// Key/value settings kept across runs. The file is SL_STORAGE when that environment variable
	/// is set, else Silverlight/&lt;application assembly&gt;/ApplicationSettings.json under the user's
	/// local data folder. Values are bool, int, double or string; the file (JSON) keeps each
	/// key with its type and value.
	/// </summary>
	public sealed class IsolatedStorageSettings
	{
		private static IsolatedStorageSettings _application;
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private readonly string _path;

		private IsolatedStorageSettings(string path)
		{
			this._path = path;
			try
			{
				foreach (KeyValuePair<string, string[]> entry in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)))
				{
					this._values[entry.Key] = Parse(entry.Value[0], entry.Value[1]);
				}
			}
			catch (Exception e) when (e is IOException || e is JsonException || e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
			{
				// A missing or unreadable file starts the settings empty.
				this._values.Clear();
			}
		}

		/// <summary>The application's settings, read from its file on first use.</summary>
		public static IsolatedStorageSettings ApplicationSettings
		{
			get
			{
				if (_application == null)
				{
					_application = new IsolatedStorageSettings(FilePath());
				}
				return _application;
			}
		}

		/// <summary>Forgets the loaded settings so the next use reads the file again.</summary>
		internal static void Forget()
		{
			_application = null;
		}

		private static string FilePath()
		{
			string path = Environment.GetEnvironmentVariable("SL_STORAGE");
			if (!string.IsNullOrEmpty(path))
			{
				return path;
			}
			string app = System.Windows.Application.Current == null ? "Application" : System.Windows.Application.Current.GetType().Assembly.GetName().Name;
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
			if (string.IsNullOrEmpty(folder))
			{
				folder = Path.GetTempPath();
			}
			return Path.Combine(folder, "Silverlight", app, "ApplicationSettings.json");
		}

		public bool Contains(string key)
		{
			return this._values.ContainsKey(key);
		}

		/// <summary>Throws if the key is already present.</summary>
		public void Add(string key, object value)
		{
			this._values.Add(key, value);
		}

		public bool Remove(string key)
		{
			return this._values.Remove(key);
		}

		/// <summary>Throws KeyNotFoundException for a missing key.</summary>
		public object this[string key]
		{
			get { return this._values[key]; }
			set { this._values[key] = value; }
		}

		/// <summary>Writes every setting to the file.</summary>
		public void Save()
		{
			Dictionary<string, string[]> saved = new Dictionary<string, string[]>();
			foreach (KeyValuePair<string, object> entry in this._values)
			{
				object value = entry.Value;
				string type = value is bool ? "bool" : value is int ? "int" : value is double ? "double" : value == null ? "null" : "string";
				saved[entry.Key] = new[] { type, value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture) };
			}
			string folder = Path.GetDirectoryName(Path.GetFullPath(this._path));
			Directory.CreateDirectory(folder);
			string temp = this._path + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(saved));
			File.Move(temp, this._path, true);
		}

		private static object Parse(string type, string value)
		{
			switch (type)
			{
				case "bool":
					return value == "True";
				case "int":
					return int.Parse(value, CultureInfo.InvariantCulture);
				case "double":
					return double.Parse(value, CultureInfo.InvariantCulture);
				case "null":
					return null;
				default:
					return value;
			}
		}
	}
}
