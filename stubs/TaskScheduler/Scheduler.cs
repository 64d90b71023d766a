// Stand-in for the Windows Task Scheduler wrapper (namespace TaskScheduler): Scheduler, its task list,
// Task and the triggers. A saved task is one XML file in the folder of the setting SchedulerFolder, so it
// outlives the process; Run starts the task's program at once and waits for it (triggers are only recorded).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StubSupport;

namespace TaskScheduler
{
	/// <summary>
	/// The scheduler of a computer; every computer name maps to the one local task folder.
	/// </summary>
	public class Scheduler
	{
		public Scheduler()
		{
			Tasks = new TaskList();
		}

		public Scheduler(string computer) : this()
		{
		}

		public TaskList Tasks { get; private set; }
	}

	/// <summary>
	/// The saved tasks: one file per task in the scheduler folder.
	/// </summary>
	public class TaskList
	{
		internal static string FileOf(string name)
		{
			return Path.Combine(StubSettings.Folder("SchedulerFolder"), name + ".xml");
		}

		/// <summary>
		/// The saved task of that name, or null when there is none.
		/// </summary>
		public Task this[string name]
		{
			get
			{
				if (string.IsNullOrEmpty(name) || !File.Exists(FileOf(name)))
					return null;
				return Task.Load(name);
			}
		}

		/// <summary>
		/// A new unsaved task; throws ArgumentException when a task of that name exists.
		/// </summary>
		public Task NewTask(string name)
		{
			if (File.Exists(FileOf(name)))
				throw new ArgumentException("A task named " + name + " already exists.", "name");
			return new Task(name);
		}

		public bool Delete(string name)
		{
			if (!File.Exists(FileOf(name)))
				return false;
			File.Delete(FileOf(name));
			return true;
		}
	}

	/// <summary>
	/// One scheduled task.
	/// </summary>
	public class Task : IDisposable
	{
		internal Task(string name)
		{
			Name = name;
			Triggers = new TriggerList();
			ApplicationName = Parameters = WorkingDirectory = Comment = Creator = Account = "";
		}

		public string Name { get; private set; }
		public string ApplicationName { get; set; }
		public string Parameters { get; set; }
		public string WorkingDirectory { get; set; }
		public string Comment { get; set; }
		public string Creator { get; set; }
		public int IdleWaitMinutes { get; set; }
		public int IdleWaitDeadlineMinutes { get; set; }
		public TimeSpan MaxRunTime { get; set; }
		public ProcessPriorityClass Priority { get; set; }
		public TaskFlags Flags { get; set; }
		public TriggerList Triggers { get; private set; }
		private string Account;

		/// <summary>
		/// Records the account (an empty name is the system account); the password is not kept.
		/// </summary>
		public void SetAccountInformation(string accountName, string password)
		{
			Account = accountName ?? "";
		}

		public void Save()
		{
			new XElement("Task", new XAttribute("Name", Name),
				new XElement("ApplicationName", ApplicationName),
				new XElement("Parameters", Parameters),
				new XElement("WorkingDirectory", WorkingDirectory),
				new XElement("Comment", Comment),
				new XElement("Creator", Creator),
				new XElement("Account", Account),
				new XElement("IdleWaitMinutes", IdleWaitMinutes),
				new XElement("IdleWaitDeadlineMinutes", IdleWaitDeadlineMinutes),
				new XElement("MaxRunTime", MaxRunTime),
				new XElement("Priority", Priority),
				new XElement("Flags", Flags),
				new XElement("Triggers", Triggers.Items.Select(t => new XElement("Trigger", t)))
			).Save(TaskList.FileOf(Name));
		}

		internal static Task Load(string name)
		{
			XElement x = XElement.Load(TaskList.FileOf(name));
			Task task = new Task(name);
			task.ApplicationName = (string)x.Element("ApplicationName");
			task.Parameters = (string)x.Element("Parameters");
			task.WorkingDirectory = (string)x.Element("WorkingDirectory");
			task.Comment = (string)x.Element("Comment");
			task.Creator = (string)x.Element("Creator");
			task.Account = (string)x.Element("Account");
			task.IdleWaitMinutes = (int)x.Element("IdleWaitMinutes");
			task.IdleWaitDeadlineMinutes = (int)x.Element("IdleWaitDeadlineMinutes");
			task.MaxRunTime = (TimeSpan)x.Element("MaxRunTime");
			task.Priority = (ProcessPriorityClass)Enum.Parse(typeof(ProcessPriorityClass), (string)x.Element("Priority"));
			task.Flags = (TaskFlags)Enum.Parse(typeof(TaskFlags), (string)x.Element("Flags"));
			task.Triggers.Items.AddRange(x.Element("Triggers").Elements("Trigger").Select(t => t.Value));
			return task;
		}

		/// <summary>
		/// Runs the program (ApplicationName against WorkingDirectory) with Parameters in WorkingDirectory
		/// and waits for it; a .exe off Windows goes through mono. A nonzero exit code throws with its output.
		/// </summary>
		public void Run()
		{
			string program = Path.Combine(WorkingDirectory, ApplicationName);
			ProcessStartInfo info = new ProcessStartInfo(program, Parameters);
			if (Path.DirectorySeparatorChar != '\\' && program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
				info = new ProcessStartInfo("mono", "\"" + program + "\" " + Parameters);
			info.WorkingDirectory = WorkingDirectory;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd() + error.Result;
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(ApplicationName + " exited with code " + process.ExitCode + ": " + output.Trim());
			}
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The triggers of a task, kept as their descriptions.
	/// </summary>
	public class TriggerList
	{
		internal readonly List<string> Items = new List<string>();

		public void Add(Trigger trigger)
		{
			Items.Add(trigger.ToString());
		}
	}

	/// <summary>
	/// When a task starts: hour and minute of the day.
	/// </summary>
	public abstract class Trigger
	{
		protected Trigger(short hour, short minutes)
		{
			StartHour = hour;
			StartMinute = minutes;
		}

		public short StartHour { get; private set; }
		public short StartMinute { get; private set; }

		protected string At
		{
			get { return StartHour.ToString("00") + ":" + StartMinute.ToString("00"); }
		}
	}

	public class DailyTrigger : Trigger
	{
		private readonly short daysInterval;

		public DailyTrigger(short hour, short minutes, short daysInterval) : base(hour, minutes)
		{
			this.daysInterval = daysInterval;
		}

		public override string ToString()
		{
			return "Daily " + At + " every " + daysInterval + " day(s)";
		}
	}

	public class WeeklyTrigger : Trigger
	{
		private readonly DaysOfTheWeek days;

		public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek daysOfTheWeek) : base(hour, minutes)
		{
			days = daysOfTheWeek;
		}

		public override string ToString()
		{
			return "Weekly " + At + " on " + days;
		}
	}

	public class MonthlyTrigger : Trigger
	{
		private readonly int[] days;

		public MonthlyTrigger(short hour, short minutes, int[] daysOfMonth) : base(hour, minutes)
		{
			days = daysOfMonth;
		}

		public override string ToString()
		{
			return "Monthly " + At + " on day " + string.Join(",", days);
		}
	}

	/// <summary>
	/// Days of the week as the scheduler numbers them: Sunday 1 up to Saturday 64.
	/// </summary>
	[Flags]
	public enum DaysOfTheWeek : short
	{
		Sunday = 0x1,
		Monday = 0x2,
		Tuesday = 0x4,
		Wednesday = 0x8,
		Thursday = 0x10,
		Friday = 0x20,
		Saturday = 0x40
	}

	[Flags]
	public enum TaskFlags
	{
		Interactive = 0x1
	}
}
