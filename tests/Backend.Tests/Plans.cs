using System;
using System.IO;
using System.Xml;
using iCSP.Stub;

namespace Backend.Tests
{
	/// <summary>
	/// The Access side's files: the platform's Access file, the plan file and the scheduler's task folder.
	/// </summary>
	public static class Plans
	{
		public static string AccessFile
		{
			get { return new PlatformClient().getDBInfo("iQS").getDataSource(); }
		}

		public static string PlanFile
		{
			get { return Screens.Bin + "DBBackupPlan.xml"; }
		}

		public static string TaskFolder
		{
			get { return Screens.Bin + "tasks"; }
		}

		/// <summary>
		/// An empty plan file, no scheduled task, and the Access file holding the given text.
		/// </summary>
		public static void Reset(string access)
		{
			Screens.UsePlatform("OLEDB");
			File.WriteAllText(PlanFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><ScheduledTasks><Scheduler><TaskList /></Scheduler></ScheduledTasks>");
			if (Directory.Exists(TaskFolder))
				Directory.Delete(TaskFolder, true);
			Directory.CreateDirectory(Path.GetDirectoryName(AccessFile));
			File.WriteAllText(AccessFile, access);
		}

		public static XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(PlanFile);
			return doc;
		}

		public static XmlNodeList Tasks()
		{
			return Load().SelectNodes("ScheduledTasks/Scheduler/TaskList/Task");
		}
	}
}
