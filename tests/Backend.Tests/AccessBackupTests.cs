/*
 * Drives the AccessBackup form without showing it. Each test resets its fixtures through Plans,
 * sets the form's controls by field name, and runs the OK handler while Screens.Answering answers
 * the form's messages. It then reads the plan document through Plans.Tasks and the scheduler task
 * files in Plans.TaskFolder. AccessRestoreTests also uses Open and ClickOK to build its records
 * and plans.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using TORVEVIA.CommonComponents.XBackup;
using Xunit;

namespace Backend.Tests
{
	public class AccessBackupTests
	{
		/// <summary>
		/// Opens AccessBackup as the platform does and sets its choices as a user would.
		/// </summary>
		internal static AccessBackup Open(bool auto, bool toFile, bool newName, string folder)
		{
			// Backup_Load runs before any choice is set, so the choices below are applied after it
			// and are the ones in force when OK is clicked.
			AccessBackup form = new AccessBackup();
			Screens.Call(form, "Backup_Load", null, EventArgs.Empty);
			// Both buttons of each pair are set explicitly, so each pair ends with exactly one
			// checked, whatever the form's defaults. newName true picks rdo_Auto, the
			// counter-named copy, and false picks rdo_Fix.
			Screens.Field<RadioButton>(form, "All_Auto").Checked = auto;
			Screens.Field<RadioButton>(form, "All_Manu").Checked = !auto;
			Screens.Field<RadioButton>(form, "rdo_File").Checked = toFile;
			Screens.Field<RadioButton>(form, "rdo_Resource").Checked = !toFile;
			Screens.Field<RadioButton>(form, "rdo_Fix").Checked = !newName;
			Screens.Field<RadioButton>(form, "rdo_Auto").Checked = newName;
			Screens.Field<TextBox>(form, "All_Location").Text = folder;
			return form;
		}

		internal static System.Collections.Generic.List<string> ClickOK(AccessBackup form)
		{
			// Runs buttonOK_Click inside Screens.Answering with DialogResult.OK and returns
			// Answering's list of texts, which the tests search for the form's messages.
			return Screens.Answering(DialogResult.OK, delegate { Screens.Click(form, "buttonOK_Click"); });
		}

		[Fact]
		public void ManualBackupCopiesTheAccessFileAndRecordsIt()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			// Open(false, true, false, folder) makes a manual backup to a file under the fixed
			// name.
			using (AccessBackup form = Open(false, true, false, folder))
				Assert.Contains("备份数据库成功！", ClickOK(form));

			// Under the fixed name the copy keeps the Access file's own name.
			string copy = Path.Combine(folder, "telnoto_iQS.mdb");
			Assert.Equal("access data", File.ReadAllText(copy));
			XmlElement task = (XmlElement)Plans.Tasks()[0];
			Assert.Equal("Manu", task.GetAttribute("Kind"));
			Assert.Equal("iQSDBBByManu", task.GetAttribute("Name"));
			Assert.Equal("File", task.SelectSingleNode("TargetType").InnerText);
			XmlElement file = (XmlElement)task.SelectSingleNode("BackupFiles/BackupFile");
			// The recorded path may use backslashes or doubled separators, so both are normalized
			// before comparing with the copy's path.
			Assert.Equal(copy, file.InnerText.Replace('\\', '/').Replace("//", "/"));
			Assert.Equal("5.0.1", file.GetAttribute("Version"));
			// For a file backup, Size is the copy's length: "access data" is 11 characters, hence
			// "11".
			Assert.Equal("11", file.GetAttribute("Size"));
			Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), file.GetAttribute("time"));
		}

		[Fact]
		public void ManualBackupUnderANewNameTakesTheFirstFreeCounter()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			// Two manual backups go into one folder under new names: the first takes counter 1,
			// and the second takes 2 because name 1 is already used.
			for (int i = 0; i < 2; i++)
				using (AccessBackup form = Open(false, true, true, folder))
					ClickOK(form);

			string prefix = "Manu_" + DateTime.Now.ToString("yyyy-MM-dd") + "_";
			Assert.True(File.Exists(Path.Combine(folder, prefix + "1_telnoto_iQS.mdb")));
			Assert.True(File.Exists(Path.Combine(folder, prefix + "2_telnoto_iQS.mdb")));
		}

		[Fact]
		public void ManualEmbeddedBackupKeepsTheZippedFileInThePlan()
		{
			Plans.Reset("access data");
			// toFile false with an empty folder makes an embedded backup, with TargetType
			// Resource, whose data is stored in the plan document itself.
			using (AccessBackup form = Open(false, false, false, ""))
				ClickOK(form);

			XmlElement task = (XmlElement)Plans.Tasks()[0];
			Assert.Equal("Resource", task.SelectSingleNode("TargetType").InnerText);
			XmlElement file = (XmlElement)task.SelectSingleNode("BackupFiles/BackupFile");
			// For an embedded backup, Size is the length of the Base64 text, not of the Access
			// file.
			Assert.Equal(file.InnerText.Length.ToString(), file.GetAttribute("Size"));
			// The text is Base64 of zipped data, and RestoreAccess.UnZipData turns it back into
			// the original bytes.
			byte[] data = new RestoreAccess().UnZipData(Convert.FromBase64String(file.InnerText));
			Assert.Equal("access data", Encoding.UTF8.GetString(data));
		}

		[Fact]
		public void WeeklyPlanSavesATaskWithATriggerForEachDay()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			using (AccessBackup form = Open(true, true, true, folder))
			{
				Screens.Field<RadioButton>(form, "All_PerWeek").Checked = true;
				Screens.Field<CheckBox>(form, "All_PerWeek_1").Checked = true;
				Screens.Field<CheckBox>(form, "All_PerWeek_3").Checked = true;
				// Unchecking _7 leaves days 1 and 3, which the plan stores as "1,3,", with a
				// trailing comma.
				Screens.Field<CheckBox>(form, "All_PerWeek_7").Checked = false;
				// Only the time of day is checked: 21:30 is stored as BeginHour 21 and BeginMinute
				// 30.
				Screens.Field<DateTimePicker>(form, "All_PerWeek_Time").Value = new DateTime(2026, 1, 1, 21, 30, 0);
				ClickOK(form);
			}

			XmlElement task = (XmlElement)Plans.Tasks()[0];
			Assert.Equal("iQSDBTaskOfWeek_1", task.GetAttribute("Name"));
			Assert.Equal("Auto", task.GetAttribute("Kind"));
			Assert.Equal("RunWeekly", task.GetAttribute("Type"));
			Assert.Equal("1,3,", task.SelectSingleNode("DaysOfTheWeek").InnerText);
			Assert.Equal("21", task.SelectSingleNode("BeginHour").InnerText);
			Assert.Equal("30", task.SelectSingleNode("BeginMinute").InnerText);
			XmlDocument saved = new XmlDocument();
			// The scheduler task saved for the plan runs DBBackupPlan.exe from Screens.Bin, with
			// the plan name as its argument. It has one trigger for each checked day, so 2 here.
			saved.Load(Path.Combine(Plans.TaskFolder, "iQSDBTaskOfWeek_1.xml"));
			Assert.Equal("DBBackupPlan.exe", saved.SelectSingleNode("Task/ApplicationName").InnerText);
			Assert.Equal("iQSDBTaskOfWeek_1", saved.SelectSingleNode("Task/Parameters").InnerText);
			Assert.Equal(Screens.Bin, saved.SelectSingleNode("Task/WorkingDirectory").InnerText);
			Assert.Equal(2, saved.SelectNodes("Task/Triggers/Trigger").Count);
		}

		[Fact]
		public void DailyPlansTakeTheFirstFreeTaskName()
		{
			Plans.Reset("access data");
			// Two daily embedded plans: the second finds iQSDBTaskOfDay_1 taken and gets
			// iQSDBTaskOfDay_2.
			for (int i = 0; i < 2; i++)
				using (AccessBackup form = Open(true, false, false, ""))
				{
					Screens.Field<RadioButton>(form, "All_PerDay").Checked = true;
					ClickOK(form);
				}

			XmlNodeList tasks = Plans.Tasks();
			Assert.Equal("iQSDBTaskOfDay_1", ((XmlElement)tasks[0]).GetAttribute("Name"));
			Assert.Equal("iQSDBTaskOfDay_2", ((XmlElement)tasks[1]).GetAttribute("Name"));
			Assert.Equal("RunDaily", ((XmlElement)tasks[1]).GetAttribute("Type"));
		}

		[Fact]
		public void MonthlyPlanRecordsItsDay()
		{
			Plans.Reset("access data");
			using (AccessBackup form = Open(true, false, false, ""))
			{
				Screens.Field<RadioButton>(form, "All_PerMonth").Checked = true;
				// The chosen day of the month is stored as BeginDay, and the plan's task file is
				// saved.
				Screens.Field<NumericUpDown>(form, "All_PerMonth_Day").Value = 15;
				ClickOK(form);
			}

			XmlElement task = (XmlElement)Plans.Tasks()[0];
			Assert.Equal("iQSDBTaskOfMonth_1", task.GetAttribute("Name"));
			Assert.Equal("15", task.SelectSingleNode("BeginDay").InnerText);
			Assert.True(File.Exists(Path.Combine(Plans.TaskFolder, "iQSDBTaskOfMonth_1.xml")));
		}

		[Fact]
		public void ABackupThatCannotBeSetUpSaysWhyKeepsTheDialogOpenAndSavesNothing()
		{
			Plans.Reset("access data");
			// Automatic mode with no interval chosen is refused.
			using (AccessBackup form = Open(true, false, false, ""))
			{
				Assert.Contains("在自动完全备份状态下请先选择备份时间间隔", ClickOK(form));
				// DialogResult None means the OK click did not close the dialog.
				Assert.Equal(DialogResult.None, form.DialogResult);
			}
			using (AccessBackup form = Open(true, false, false, ""))
			{
				// Weekly with day 7 unchecked and no other day checked is refused with a request
				// to pick a day.
				Screens.Field<RadioButton>(form, "All_PerWeek").Checked = true;
				Screens.Field<CheckBox>(form, "All_PerWeek_7").Checked = false;
				Assert.Contains("请确定在星期几进行备份", ClickOK(form));
				Assert.Equal(DialogResult.None, form.DialogResult);
			}
			// With the Access file gone, a manual backup yields exactly one message.
			File.Delete(Plans.AccessFile);
			using (AccessBackup form = Open(false, true, false, Screens.TempDir()))
			{
				Assert.Equal(new[] { "指定的ACCESS数据库文件不存在！" }, ClickOK(form));
				Assert.Equal(DialogResult.None, form.DialogResult);
			}
			// Reset runs again because the Access file was deleted above.
			Plans.Reset("access data");

			Assert.Empty(Plans.Tasks());
			// The task folder may not exist at all; either way it must hold no task files.
			Assert.False(Directory.Exists(Plans.TaskFolder) && Directory.GetFiles(Plans.TaskFolder).Length > 0);
		}
	}
}
