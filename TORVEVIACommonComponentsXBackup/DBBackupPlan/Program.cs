/*
 * Runs one named backup plan from the command line. Main requires the plan name as its first
 * argument, returns 0 on success, and turns any failure into a line on standard error with exit
 * code 1. Backup loads the plan document through RestoreAccess and finds the Task whose trimmed
 * Name equals the argument. It then copies the source database either to a target folder or, for
 * any other target type, into the plan as zipped Base64 text. Finally it appends a BackupFile
 * record and saves the document to RestoreAccess.getXMLPath().
 */
using System;
using System.IO;
using System.Xml;
using ORMapping.Utils;

namespace TORVEVIA.CommonComponents.XBackup
{
	/// <summary>
	/// 备份计划执行程序：计划任务以任务名为参数运行本程序，按 DBBackupPlan.xml 中同名计划备份 ACCESS 数据库。
	/// </summary>
	public class DBBackupPlan
	{
		public static int Main(string[] args)
		{
			try
			{
				if (args.Length < 1)
					throw new Exception("请指定备份计划名称");
				Backup(args[0]);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("执行备份计划失败：" + ex.Message);
				return 1;
			}
		}

		/// <summary>
		/// 按计划备份其 SourcePath，把备份记录加到该计划的 BackupFiles 下并保存计划文件
		/// </summary>
		public static void Backup(string taskName)
		{
			RestoreAccess objRestoreAccess = new RestoreAccess();
			XmlDocument doc = objRestoreAccess.loadPlanDocument();
			XmlElement plan = null;
			foreach (XmlElement item in doc.SelectNodes("ScheduledTasks/Scheduler/TaskList/Task"))
			{
				// Only the stored name is trimmed; the argument is compared as given and
				// case-sensitively, and the first matching Task wins.
				if (item.GetAttribute("Name").Trim() == taskName)
				{
					plan = item;
					break;
				}
			}
			if (plan == null)
				throw new Exception("备份计划" + taskName + "不存在");

			FileInfo file = new FileInfo(plan.SelectSingleNode("SourcePath").InnerText);
			if (!file.Exists)
				throw new Exception("指定的ACCESS数据库文件不存在！");
			string mdbString = "";
			long length = 0;
			if (plan.SelectSingleNode("TargetType").InnerText.Trim().ToLower() == "file")
			{
				string path = plan.SelectSingleNode("TargetPath").InnerText.Trim();
				// Adds a separator so folder and file name can be concatenated; for example,
				// "D:\bak" becomes "D:\bak\".
				if (!path.EndsWith("\\") && !path.EndsWith("/"))
					path = path + @"\";
				string fileName = file.Name;
				// 新文件名：计划类型_日期_序号_原文件名，序号取该目录中当天第一个未用的
				if (plan.SelectSingleNode("TargetFile").InnerText.Trim().ToLower() == "auto")
				{
					int i = 1;
					string prefix = plan.GetAttribute("Kind") + "_" + DateTime.Now.ToString("yyyy-MM-dd") + "_";
					// Finds the first unused sequence number for today; for example, if
					// Kind_date_1_name and Kind_date_2_name already exist in the folder, i ends at
					// 3.
					while (File.Exists(path + prefix + i.ToString() + "_" + fileName))
						i++;
					fileName = prefix + i.ToString() + "_" + fileName;
				}
				// Overwrite is true, so a fixed TargetFile replaces the earlier backup of the same
				// name.
				file.CopyTo(path + fileName, true);
				mdbString = path + fileName;
				// Size is the source file length in bytes here but the Base64 text length in the
				// embedded branch, so the two values are not comparable.
				length = file.Length;
			}
			else
			{
				// 嵌入的资源：压缩后以 Base64 保存在计划文件中
				string tmp = AppConfigurationSettings.BaseDirectory + "iQSDBtmp.mdb";
				// The database is copied to a temp file first, and the bytes are read and zipped
				// from that copy, which is then deleted.
				file.CopyTo(tmp, true);
				mdbString = Convert.ToBase64String(objRestoreAccess.ZipData(File.ReadAllBytes(tmp)));
				File.Delete(tmp);
				length = mdbString.Length;
			}

			XmlNode backupFiles = plan.SelectSingleNode("BackupFiles");
			if (backupFiles == null)
				backupFiles = plan.AppendChild(doc.CreateElement("BackupFiles"));
			XmlElement backupFile = doc.CreateElement("BackupFile");
			backupFile.InnerText = mdbString;
			backupFile.SetAttribute("time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			backupFile.SetAttribute("Version", objRestoreAccess.GetVersion());
			backupFile.SetAttribute("Size", length.ToString());
			backupFiles.AppendChild(backupFile);
			doc.Save(objRestoreAccess.getXMLPath());
		}
	}
}
