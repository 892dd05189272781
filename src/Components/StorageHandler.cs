/*
 * Stores and reads named values in the application's isolated storage settings. Set overwrites an
 * existing key or adds a new one, then saves straight away, so each write persists on its own. Get
 * returns null for a missing key, and callers must cast the object it returns. The public string
 * fields supply the key names.
 */
using System;
using System.Linq;
using System.IO.IsolatedStorage;

namespace CubeTest.Components
{
    public static class StorageHandler
    {
		public static void Set(string name, object value)
		{
			// The check picks between overwrite and Add, because adding a key that already exists
			// throws.
			if (IsolatedStorageSettings.ApplicationSettings.Contains(name))
			{
				IsolatedStorageSettings.ApplicationSettings[name] = value;
			}
			else
			{
				IsolatedStorageSettings.ApplicationSettings.Add(name, value);
			}
			IsolatedStorageSettings.ApplicationSettings.Save();
		}

		public static object Get(string name)
		{
			// A stored null and a missing key both come back as null.
			return (IsolatedStorageSettings.ApplicationSettings.Contains(name) ? IsolatedStorageSettings.ApplicationSettings[name] : null);
		}

		/// <summary>
		/// These key fields are not readonly, so assigning to one changes the key used everywhere.
		/// </summary>
		public static string MusicEnabledName = "MusicEnabled";
		public static string SfxEnabledName = "SfxEnabled";
		public static string HelpEnabledName = "HelpEnabled";
		public static string FirstPlay = "FirstPlay";
		public static string InstanceIDName = "InstanceID";
		/// <summary>
		/// There are sixteen level-completion keys, numbered 1 to 16.
		/// </summary>
		public static string Level1Complete = "Level1Complete";
		public static string Level2Complete = "Level2Complete";
		public static string Level3Complete = "Level3Complete";
		public static string Level4Complete = "Level4Complete";
		public static string Level5Complete = "Level5Complete";
		public static string Level6Complete = "Level6Complete";
		public static string Level7Complete = "Level7Complete";
		public static string Level8Complete = "Level8Complete";
		public static string Level9Complete = "Level9Complete";
		public static string Level10Complete = "Level10Complete";
		public static string Level11Complete = "Level11Complete";
		public static string Level12Complete = "Level12Complete";
		public static string Level13Complete = "Level13Complete";
		public static string Level14Complete = "Level14Complete";
		public static string Level15Complete = "Level15Complete";
		public static string Level16Complete = "Level16Complete";
    }
}
