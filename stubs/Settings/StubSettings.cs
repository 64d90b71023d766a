// Stand-in plumbing, compiled into each stand-in in stubs/: reads the one settings file of the
// start folder (settings.ini, key=value lines, # comments); BACKEND_<KEY> in the environment
// overrides a key.
using System;
using System.IO;

namespace StubSupport
{
	internal static class StubSettings
	{
		public static string BaseDirectory
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				return dir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? dir : dir + System.IO.Path.DirectorySeparatorChar;
			}
		}

		public static string Get(string key)
		{
			string env = Environment.GetEnvironmentVariable("BACKEND_" + key.ToUpper());
			if (!string.IsNullOrEmpty(env))
				return env;
			foreach (string line in File.ReadAllLines(BaseDirectory + "settings.ini"))
			{
				int i = line.IndexOf('=');
				if (line.TrimStart().StartsWith("#") || i < 0)
					continue;
				if (line.Substring(0, i).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
					return line.Substring(i + 1).Trim();
			}
			throw new InvalidOperationException("settings.ini has no " + key);
		}

		/// <summary>
		/// A path setting resolved against the start folder.
		/// </summary>
		public static string Path(string key)
		{
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(BaseDirectory, Get(key)));
		}

		/// <summary>
		/// A folder setting resolved against the start folder; the folder is created when missing.
		/// </summary>
		public static string Folder(string key)
		{
			string dir = Path(key);
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
