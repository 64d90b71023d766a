using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("Backend.Tests.StartFolder", "Backend.Tests")]

namespace Backend.Tests
{
	/// <summary>
	/// xunit's own test framework, which at the end of the run also puts back the start folder's files that the tests
	/// change: the plan file, the scheduler's task folder, the platform's Access file, the outbox, the wood receipts
	/// and the SQLDMO log, each with the content it had before the run, or absent if it was.
	/// </summary>
	public class StartFolder : XunitTestFramework, IDisposable
	{
		/// <summary>
		/// Each path's files and their content: the path itself for a file, the files under it for a folder, null when absent.
		/// </summary>
		readonly Dictionary<string, Dictionary<string, byte[]>> saved = new Dictionary<string, Dictionary<string, byte[]>>();

		public StartFolder(IMessageSink messageSink) : base(messageSink)
		{
			Screens.UsePlatform("OLEDB");
			foreach (string path in new string[] { Plans.PlanFile, Plans.TaskFolder, Plans.AccessFile, Screens.Bin + "outbox", Screens.Bin + "wood", Screens.Bin + "sqldmo.log" })
			{
				if (Directory.Exists(path))
					saved[path] = Directory.GetFiles(path, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllBytes);
				else
					saved[path] = File.Exists(path) ? new Dictionary<string, byte[]> { { path, File.ReadAllBytes(path) } } : null;
			}
		}

		public new void Dispose()
		{
			foreach (KeyValuePair<string, Dictionary<string, byte[]>> path in saved)
			{
				if (Directory.Exists(path.Key))
					Directory.Delete(path.Key, true);
				if (File.Exists(path.Key))
					File.Delete(path.Key);
				if (path.Value == null)
					continue;
				Directory.CreateDirectory(path.Value.ContainsKey(path.Key) ? Path.GetDirectoryName(path.Key) : path.Key);
				foreach (KeyValuePair<string, byte[]> file in path.Value)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(file.Key));
					File.WriteAllBytes(file.Key, file.Value);
				}
			}
			base.Dispose();
		}
	}
}
