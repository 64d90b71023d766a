/*
 * Drives RestoreDataBase under the SQLCLIENT provider as a user would, and checks the statements
 * its restore and add-backup buttons send by reading the lines the SQLDMO log gains. Open sets the
 * provider, runs the load handler with message boxes answered, and hands back their texts. Each
 * test switches the provider back to OLEDB after disposing the panel, so that later tests find the
 * Access setup.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using TORVEVIA.CommonComponents.XBackup;
using Xunit;

namespace Backend.Tests
{
	/// <summary>
	/// frmRestoreDB's SQL Server panel and the SQLBackup dialog it opens; no SQL Server runs here.
	/// </summary>
	public class SqlServerPanelTests
	{
		static RestoreDataBase Open(out string[] shown)
		{
			Screens.UsePlatform("SQLCLIENT");
			RestoreDataBase panel = new RestoreDataBase();
			// The texts are returned rather than checked here, because the backup set list fails
			// to load and shows a box that the caller asserts on.
			shown = Screens.Answering(DialogResult.OK, delegate { Screens.Call(panel, "RestoreDataBase_Load", null, EventArgs.Empty); }).ToArray();
			return panel;
		}

		[Fact]
		public void RestoringFromFilesSendsOneRestorePerFileInListOrder()
		{
			string[] shown;
			string[] log;
			using (RestoreDataBase panel = Open(out shown))
			{
				// The backup set list comes from msdb, which no machine here runs.
				Assert.Single(shown);
				Assert.StartsWith("加载失败：", shown[0]);

				Screens.Field<RadioButton>(panel, "File_Enable").Checked = true;
				ListView files = Screens.Field<ListView>(panel, "lstBackFiles");
				// With the list still empty, OK shows only a prompt, so that single text must be
				// the whole result.
				Assert.Equal(new[] { "请选择要还原的备份文件！" }, Screens.Answering(DialogResult.OK, delegate { Screens.Click(panel, "btnOK_Click"); }));
				files.Items.Add("/backup/a.bak");
				files.Items.Add("/backup/x.bak");
				files.Items.Add(@"\\server\backup\b.trn");
				IntPtr handle = files.Handle;
				files.Items[1].Selected = true;
				// Removes the selected x.bak, which leaves a.bak and then b.trn; the assertions
				// below find no restore for x.bak.
				Screens.Click(panel, "btnDel_Click");
				// Moving the choice from type 1 to type 3 makes each file restore as a log, as the
				// expected 'restore log' lines show.
				Screens.Field<RadioButton>(panel, "rdoBackupType3").Checked = true;
				Screens.Field<RadioButton>(panel, "rdoBackupType1").Checked = false;
				log = ToolTests.SqlDmoLog(delegate { Screens.Answering(DialogResult.OK, delegate { Screens.Click(panel, "btnOK_Click"); }); });
				Screens.Click(panel, "btnDelAll_Click");
				Assert.Empty(files.Items);
			}
			Screens.UsePlatform("OLEDB");

			// Trace: two files remain, so there are two restores in list order; the first uses
			// norecovery and the last uses recovery.
			string[] restores = log.Where(l => l.Contains("restore ")).ToArray();
			Assert.Equal(2, restores.Length);
			Assert.EndsWith("use master restore log [telnoto_iQS] from disk  = '/backup/a.bak'  with norecovery", restores[0]);
			Assert.EndsWith(@"use master restore log [telnoto_iQS] from disk  = '\\server\backup\b.trn'  with recovery", restores[1]);
		}

		[Fact]
		public void AddingABackupSendsTheChosenTypeToTheChosenFile()
		{
			string[] shown;
			string[] log;
			using (RestoreDataBase panel = Open(out shown))
			{
				bool done = false;
				Timer timer = new Timer();
				timer.Interval = 50;
				timer.Tick += delegate
				{
					SQLBackup dialog = Application.OpenForms.OfType<SQLBackup>().FirstOrDefault();
					// The timer keeps ticking; done stops it from filling and confirming the
					// dialog a second time, and it stays false until a SQLBackup form is open.
					if (dialog == null || done)
						return;
					done = true;
					Screens.Field<RadioButton>(dialog, "rdoBackupType2").Checked = true;
					Screens.Field<RadioButton>(dialog, "rdoBackupType1").Checked = false;
					// The apostrophe checks quoting: the logged statement doubles it as it''s.
					Screens.Field<TextBox>(dialog, "txtFile").Text = "/backup/it's.bak";
					Screens.Click(dialog, "btnOK_Click");
				};
				timer.Start();
				// After OK the panel reloads the backup set list from msdb, which no machine here runs.
				log = ToolTests.SqlDmoLog(delegate { Assert.Throws<SqlException>(delegate { Screens.Click(panel, "btnAdd_Click"); }); });
				timer.Stop();
				// Fails if the dialog never appeared during the click.
				Assert.True(done);
			}
			Screens.UsePlatform("OLEDB");

			Assert.Contains(log, l => l.EndsWith("backup database [telnoto_iQS] to disk = '/backup/it''s.bak' with differential"));
		}
	}
}
