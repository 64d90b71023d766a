using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using iCSP.Stub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
	/// <summary>
	/// Drives the screens as the platform opens them: the stand-in platform client and an instance id in
	/// the AppDomain data, private handlers called as a click would, message boxes answered.
	/// </summary>
	public static class Screens
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";

		public static void UsePlatform(string provider)
		{
			Environment.SetEnvironmentVariable("BACKEND_PROVIDER", provider);
			AppDomain.CurrentDomain.SetData("stub", new PlatformClient());
			AppDomain.CurrentDomain.SetData("svrInstanceID", "iQS");
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public static object Call(object owner, string method, params object[] args)
		{
			MethodInfo m = owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			try
			{
				return m.Invoke(owner, args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		public static void Click(object owner, string handler)
		{
			Call(owner, handler, null, EventArgs.Empty);
		}

		/// <summary>
		/// Runs the action while every message box that opens is answered; returns the texts shown.
		/// </summary>
		public static List<string> Answering(DialogResult answer, Action action)
		{
			List<string> texts = new List<string>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (f.GetType().Name != "MessageBoxForm" || f.DialogResult != DialogResult.None)
						continue;
					texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
					f.DialogResult = answer;
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
			}
			return texts;
		}

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
