// The start example: does the iCSP platform's part and no more. It puts the platform client stand-in
// and a server instance id into the AppDomain data, then opens the named screen.
using System;
using System.IO;
using System.Windows.Forms;
using iCSP.Stub;
using TORVEVIA.AppComponents.DownloadProcess;
using TORVEVIA.CommonComponents.XBackup;
using TORVEVIA.Framework.InterfaceMP1;

namespace Examples
{
	public class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			AppDomain.CurrentDomain.SetData("stub", new PlatformClient());
			AppDomain.CurrentDomain.SetData("svrInstanceID", "iQS");
			if (args.Length == 2 && args[0] == "form")
			{
				Application.Run(OpenForm(args[1]));
				return 0;
			}
			if (args.Length >= 3 && args[0] == "message")
				return Message(args);
			Console.Error.WriteLine("usage: Host form frmRestoreDB|AccessBackup|FrmDBTool|DataImportOut");
			Console.Error.WriteLine("       Host message TOPIC FILE [ACTION] [--pump]");
			return 2;
		}

		static Form OpenForm(string name)
		{
			switch (name)
			{
				case "frmRestoreDB": return new frmRestoreDB();
				case "AccessBackup": return new AccessBackup();
				case "FrmDBTool": return new FrmDBTool();
				case "DataImportOut": return new DataImportOut();
			}
			throw new ArgumentException("no screen named " + name);
		}

		/// <summary>
		/// Hands the message file to Processor.ProcessDownloadedData (with a pump when --pump is given,
		/// else null) and prints what it returned (exit 0) or threw (exit 1).
		/// </summary>
		static int Message(string[] args)
		{
			string action = args.Length > 3 && args[3] != "--pump" ? args[3] : "";
			IMessagePump_1 pump = Array.IndexOf(args, "--pump") > 2 ? new MessagePump() : null;
			try
			{
				Console.WriteLine(Processor.ProcessDownloadedData(args[1], File.ReadAllBytes(args[2]), pump, action));
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.GetType().FullName + ": " + ex.Message);
				return 1;
			}
		}

		/// <summary>
		/// The message pump handed in with --pump.
		/// </summary>
		class MessagePump : IMessagePump_1
		{
		}
	}
}
