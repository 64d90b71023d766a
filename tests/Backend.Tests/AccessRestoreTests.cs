/*
 * Tests the restore side of Access backups. Records and plans are made through AccessBackup using
 * AccessBackupTests.Open and ClickOK. Then the AccessRestoreDataBase panel is loaded, and its
 * button handlers are called by name while Screens.Answering answers its questions. Checks read
 * the panel's two list views (lvBackupFiles for backup records, lvPlans for plans), the Access
 * file, the plan document through Plans and the task files in Plans.TaskFolder. The last tests
 * call DBBackupPlan.Main, RestoreAccess.loadPlanDocument and RestoreDataview.LoadFileDataView
 * directly.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TORVEVIA.CommonComponents.XBackup;
using Xunit;

namespace Backend.Tests
{
	public class AccessRestoreTests
	{
		/// <summary>
		/// Makes a manual backup under the fixed name. A null folder makes it an embedded backup
		/// held in the plan document instead of a copied file.
		/// </summary>
		static void ManualBackup(string folder)
		{
			using (AccessBackup form = AccessBackupTests.Open(false, folder != null, false, folder ?? ""))
				AccessBackupTests.ClickOK(form);
		}

		/// <summary>
		/// Makes a weekly plan on days 1 and 3 at 21:30 that copies under new counter names into
		/// folder, saving task iQSDBTaskOfWeek_1.
		/// </summary>
		static void WeeklyPlan(string folder)
		{
			using (AccessBackup form = AccessBackupTests.Open(true, true, true, folder))
			{
				Screens.Field<RadioButton>(form, "All_PerWeek").Checked = true;
				Screens.Field<CheckBox>(form, "All_PerWeek_1").Checked = true;
				Screens.Field<CheckBox>(form, "All_PerWeek_3").Checked = true;
				Screens.Field<CheckBox>(form, "All_PerWeek_7").Checked = false;
				Screens.Field<DateTimePicker>(form, "All_PerWeek_Time").Value = new DateTime(2026, 1, 1, 21, 30, 0);
				AccessBackupTests.ClickOK(form);
			}
		}

		/// <summary>
		/// The Access panel of frmRestoreDB, loaded.
		/// </summary>
		static AccessRestoreDataBase Open()
		{
			AccessRestoreDataBase panel = new AccessRestoreDataBase(Plans.AccessFile);
			// The load handler runs inside Answering with OK, so any message it shows during load
			// gets an answer.
			Screens.Answering(DialogResult.OK, delegate { Screens.Call(panel, "AccessRestoreDataBase_Load", null, EventArgs.Empty); });
			return panel;
		}

		static ListView Records(AccessRestoreDataBase panel)
		{
			return Screens.Field<ListView>(panel, "lvBackupFiles");
		}

		static ListView PlanList(AccessRestoreDataBase panel)
		{
			return Screens.Field<ListView>(panel, "lvPlans");
		}

		static System.Collections.Generic.List<string> Click(AccessRestoreDataBase panel, string handler)
		{
			// Runs a panel handler, answering Yes to whatever it asks, and returns the texts
			// Answering collected.
			return Screens.Answering(DialogResult.Yes, delegate { Screens.Click(panel, handler); });
		}

		[Fact]
		public void LoadListsEveryRecordAndThePlansWhoseTaskExists()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			// Makes a file record, an embedded record, a weekly plan and a daily plan. Deleting
			// the daily plan's task file then leaves that plan in the document with no task.
			ManualBackup(folder);
			ManualBackup(null);
			WeeklyPlan(folder);
			using (AccessBackup form = AccessBackupTests.Open(true, false, false, ""))
			{
				Screens.Field<RadioButton>(form, "All_PerDay").Checked = true;
				AccessBackupTests.ClickOK(form);
			}
			File.Delete(Path.Combine(Plans.TaskFolder, "iQSDBTaskOfDay_1.xml"));

			using (AccessRestoreDataBase panel = Open())
			{
				ListView records = Records(panel);
				// Only the two manual backups are records, since neither plan has run; the file
				// record is listed first.
				Assert.Equal(2, records.Items.Count);
				// Column 2 is the kind, 3 the version and 5 the location, which for an embedded
				// record is a fixed label rather than a path.
				Assert.Equal("手动", records.Items[0].SubItems[2].Text);
				Assert.Equal("5.0.1", records.Items[0].SubItems[3].Text);
				Assert.EndsWith("telnoto_iQS.mdb", records.Items[0].SubItems[5].Text);
				Assert.Equal("(嵌入的资源)", records.Items[1].SubItems[5].Text);
				ListView plans = PlanList(panel);
				// The daily plan is left out because its task file is gone. The weekly plan shows
				// its days by name, joined with the time by "|", and its target.
				Assert.Single(plans.Items);
				Assert.Equal("每周", plans.Items[0].SubItems[1].Text);
				Assert.Equal("星期一|星期三|21:30", plans.Items[0].SubItems[2].Text);
				Assert.Equal("文件", plans.Items[0].SubItems[3].Text);
			}
		}

		[Fact]
		public void ConfirmCopiesTheCheckedFileRecordOverTheAccessFile()
		{
			Plans.Reset("version 1");
			ManualBackup(Screens.TempDir());
			// The backup holds "version 1", and the Access file is changed afterwards so the
			// restore has something to undo.
			File.WriteAllText(Plans.AccessFile, "version 2");

			using (AccessRestoreDataBase panel = Open())
			{
				Records(panel).Items[0].Checked = true;
				// The success message names the path of the restored Access file.
				Assert.Contains("还原数据库(" + Plans.AccessFile + ") 成功！", Click(panel, "buttonOK_Click"));
			}
			Assert.Equal("version 1", File.ReadAllText(Plans.AccessFile));
		}

		[Fact]
		public void ConfirmUnzipsTheCheckedEmbeddedRecordOverTheAccessFile()
		{
			Plans.Reset("embedded version");
			ManualBackup(null);
			// The current file and the leftover copy are both longer than the embedded data. The
			// exact content check therefore also shows that no trailing text from either survives
			// the restore.
			File.WriteAllText(Plans.AccessFile, "a longer later version");
			// A longer temporary copy left by an earlier restore that failed, where the panel writes it.
			string left = AppDomain.CurrentDomain.BaseDirectory + "iQSDBtmp.mdb";
			File.WriteAllText(left, "a longer copy left behind");

			using (AccessRestoreDataBase panel = Open())
			{
				Records(panel).Items[0].Checked = true;
				Click(panel, "buttonOK_Click");
			}
			Assert.Equal("embedded version", File.ReadAllText(Plans.AccessFile));
			// The temporary copy does not remain after the restore.
			Assert.False(File.Exists(left));
		}

		[Fact]
		public void ConfirmWithNoRecordCheckedAsksForOne()
		{
			Plans.Reset("version 1");
			ManualBackup(Screens.TempDir());
			File.WriteAllText(Plans.AccessFile, "version 2");

			using (AccessRestoreDataBase panel = Open())
				Assert.Equal(new[] { "请选择要还原的备份记录！" }, Click(panel, "buttonOK_Click"));
			Assert.Equal("version 2", File.ReadAllText(Plans.AccessFile));
		}

		[Fact]
		public void DeletingARecordTakesItOutOfThePlanFileAndTheList()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			ManualBackup(folder);
			ManualBackup(null);

			using (AccessRestoreDataBase panel = Open())
			{
				// Item 1 is the embedded record. The check is that no message contains 失败, rather
				// than that a particular message appears.
				Records(panel).Items[1].Checked = true;
				Assert.Empty(Click(panel, "btnDel_Click").Where(t => t.Contains("失败")));
				Assert.Single(Records(panel).Items);
			}
			// Only the file record's BackupFile remains in the plan document.
			XmlNodeList files = Plans.Load().SelectNodes("//BackupFile");
			Assert.Single(files);
			Assert.EndsWith("telnoto_iQS.mdb", files[0].InnerText);
		}

		[Fact]
		public void AddOpensAccessBackupAndListsWhatItSaved()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			using (AccessRestoreDataBase panel = Open())
			{
				bool done = false;
				// The form that btnAdd_Click opens is filled in from a Windows Forms timer. Its
				// Tick runs on this thread only while messages are pumped, as they are during the
				// click, and every 50 ms it looks for an open AccessBackup.
				Timer timer = new Timer();
				timer.Interval = 50;
				timer.Tick += delegate
				{
					AccessBackup form = Application.OpenForms.OfType<AccessBackup>().FirstOrDefault();
					if (form == null || done)
						return;
					// done is set before acting, so later ticks do nothing. The assertion below
					// shows that the form was found at all.
					done = true;
					Screens.Field<RadioButton>(form, "All_Auto").Checked = false;
					Screens.Field<RadioButton>(form, "All_Manu").Checked = true;
					Screens.Field<TextBox>(form, "All_Location").Text = folder;
					Screens.Click(form, "buttonOK_Click");
				};
				timer.Start();
				Screens.Answering(DialogResult.OK, delegate { Screens.Click(panel, "btnAdd_Click"); });
				timer.Stop();
				Assert.True(done);
				// The panel lists the new record without a refresh.
				Assert.Single(Records(panel).Items);
				Assert.Equal("手动", Records(panel).Items[0].SubItems[2].Text);
			}
		}

		[Fact]
		public void DeletingAPlanDeletesItsTaskAndFlagsIt()
		{
			Plans.Reset("access data");
			WeeklyPlan(Screens.TempDir());

			using (AccessRestoreDataBase panel = Open())
			{
				PlanList(panel).Items[0].Checked = true;
				// Deleting the plan removes its task file, but the plan stays in the document,
				// marked DelFlag="true".
				Click(panel, "btnPlanDel_Click");
				Assert.Empty(PlanList(panel).Items);
			}
			Assert.False(File.Exists(Path.Combine(Plans.TaskFolder, "iQSDBTaskOfWeek_1.xml")));
			Assert.Equal("true", ((XmlElement)Plans.Tasks()[0]).GetAttribute("DelFlag"));
		}

		[Fact]
		public void RunNowRunsTheTaskProgramWhichBacksUpAsThePlanSays()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			WeeklyPlan(folder);

			using (AccessRestoreDataBase panel = Open())
			{
				PlanList(panel).Items[0].Checked = true;
				// The record made by the run is listed by the time the handler returns, labelled
				// as automatic weekly.
				Assert.Contains("备份计划执行成功!", Click(panel, "btnRun_Click"));
				Assert.Single(Records(panel).Items);
				Assert.Equal("自动(每周)", Records(panel).Items[0].SubItems[2].Text);
			}
			// The plan copies under new names, so the run's file is Auto_, then today's date, then
			// _1_telnoto_iQS.mdb, in the plan's folder.
			string copy = Path.Combine(folder, "Auto_" + DateTime.Now.ToString("yyyy-MM-dd") + "_1_telnoto_iQS.mdb");
			Assert.Equal("access data", File.ReadAllText(copy));
		}

		[Fact]
		public void RestoringPlansMakesTheMissingTasksAgain()
		{
			Plans.Reset("access data");
			WeeklyPlan(Screens.TempDir());
			ManualBackup(null);
			File.Delete(Path.Combine(Plans.TaskFolder, "iQSDBTaskOfWeek_1.xml"));

			using (AccessRestoreDataBase panel = Open())
			{
				// With its task file deleted, the weekly plan is not listed.
				Assert.Empty(PlanList(panel).Items);
				// btnInit_Click makes the missing task again. The plan list is only updated by the
				// refresh below.
				Click(panel, "btnInit_Click");
				// The record listed before is still the one that a delete takes out of the plan file.
				Records(panel).Items[0].Checked = true;
				Assert.Empty(Click(panel, "btnDel_Click").Where(t => t.Contains("失败")));
				Assert.Empty(Plans.Load().SelectNodes("//BackupFile"));
				Click(panel, "btnFresh_Click");
				Assert.Single(PlanList(panel).Items);
			}
			XmlDocument task = new XmlDocument();
			task.Load(Path.Combine(Plans.TaskFolder, "iQSDBTaskOfWeek_1.xml"));
			// The remade task has both weekly triggers again.
			Assert.Equal(2, task.SelectNodes("Task/Triggers/Trigger").Count);
		}

		[Fact]
		public void RefreshReloadsAndAColumnClickSortsOneWayThenTheOther()
		{
			Plans.Reset("access data");
			string folder = Screens.TempDir();
			using (AccessBackup form = AccessBackupTests.Open(false, true, true, folder))
				AccessBackupTests.ClickOK(form);

			using (AccessRestoreDataBase panel = Open())
			{
				// A second backup made after the panel loaded is not listed until btnFresh_Click
				// reloads.
				using (AccessBackup form = AccessBackupTests.Open(false, true, true, folder))
					AccessBackupTests.ClickOK(form);
				Assert.Single(Records(panel).Items);
				Click(panel, "btnFresh_Click");
				Assert.Equal(2, Records(panel).Items.Count);

				// Reading Handle creates the list view's window; the value itself is not used.
				IntPtr handle = Records(panel).Handle;
				// Column 5 is the location. The first click sorts one way and the second the
				// other, so the first row changes.
				Screens.Call(panel, "lvBackupFiles_ColumnClick", null, new ColumnClickEventArgs(5));
				string first = Records(panel).Items[0].SubItems[5].Text;
				Screens.Call(panel, "lvBackupFiles_ColumnClick", null, new ColumnClickEventArgs(5));
				string[] paths = Records(panel).Items.Cast<ListViewItem>().Select(i => i.SubItems[5].Text).ToArray();
				Assert.NotEqual(first, paths[0]);
				// Both counter names, _1_ and _2_, are still present after sorting.
				Assert.Contains("_1_", paths.Min());
				Assert.Contains("_2_", paths.Max());
			}
		}

		[Fact]
		public void DBBackupPlanEmbedsTheFileForAResourcePlan()
		{
			Plans.Reset("access data");
			using (AccessBackup form = AccessBackupTests.Open(true, false, false, ""))
			{
				// A monthly plan with an empty folder embeds its backups in the plan document.
				Screens.Field<RadioButton>(form, "All_PerMonth").Checked = true;
				AccessBackupTests.ClickOK(form);
			}

			// Main returns 0 on success and adds a BackupFile under the Task element of that plan
			// name.
			Assert.Equal(0, DBBackupPlan.Main(new[] { "iQSDBTaskOfMonth_1" }));
			XmlElement file = (XmlElement)Plans.Load().SelectSingleNode("//Task[@Name='iQSDBTaskOfMonth_1']/BackupFiles/BackupFile");
			Assert.Equal("5.0.1", file.GetAttribute("Version"));
			byte[] data = new RestoreAccess().UnZipData(Convert.FromBase64String(file.InnerText));
			Assert.Equal("access data", System.Text.Encoding.UTF8.GetString(data));
		}

		[Fact]
		public void DBBackupPlanReportsAnUnknownPlanAndChangesNothing()
		{
			Plans.Reset("access data");
			WeeklyPlan(Screens.TempDir());
			string before = File.ReadAllText(Plans.PlanFile);

			// No plan iQSDBTaskOfDay_9 exists, so Main returns 1 and the plan file's text stays
			// identical.
			Assert.Equal(1, DBBackupPlan.Main(new[] { "iQSDBTaskOfDay_9" }));
			Assert.Equal(before, File.ReadAllText(Plans.PlanFile));
		}

		[Fact]
		public void AMissingPlanFileIsNamedInTheError()
		{
			Plans.Reset("access data");
			File.Delete(Plans.PlanFile);
			try
			{
				// The message is the plan file's path followed by 不存在.
				Exception ex = Assert.Throws<Exception>(() => new RestoreAccess().loadPlanDocument());
				Assert.Equal(Plans.PlanFile + "不存在", ex.Message);
			}
			finally
			{
				// The plan file is restored even when an assertion fails, so later tests find it.
				Plans.Reset("access data");
			}
		}

		[Fact]
		public void LoadFileDataViewLabelsTheTypesAndDefaultsToFullBackupsNewestFirst()
		{
			DataSet ds = new DataSet();
			DataTable t = ds.Tables.Add("backupset");
			t.Columns.Add("Type");
			t.Columns.Add("MyType");
			t.Columns.Add("backup_finish_date", typeof(DateTime));
			t.Rows.Add("D", "", new DateTime(2026, 1, 1));
			t.Rows.Add("I", "", new DateTime(2026, 1, 2));
			t.Rows.Add("L", "", new DateTime(2026, 1, 3));
			t.Rows.Add("D", "", new DateTime(2026, 1, 4));

			// With the two empty arguments the view holds only the two D rows, newest
			// backup_finish_date first: the row of the 4th comes before the row of the 1st.
			DataView view = new RestoreDataview().LoadFileDataView(ds, "", "");
			Assert.Equal(new[] { "完全备份", "增量备份", "日志备份", "完全备份" }, t.Rows.Cast<DataRow>().Select(r => (string)r["MyType"]));
			Assert.Equal(2, view.Count);
			Assert.Equal(new DateTime(2026, 1, 4), view[0]["backup_finish_date"]);
		}
	}
}
