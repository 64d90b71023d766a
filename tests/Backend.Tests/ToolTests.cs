/*
 * Exercises two forms by setting their private controls and clicking btnStart_Click with every
 * message box answered OK. FrmDBTool is tested for backup and restore under the Access and SQL
 * Server providers, and DataImportOut for export and import against the database named in
 * settings.ini. The Access tests start from Plans.Reset so that the database file holds known
 * text. The SQL Server tests compare only the lines the SQLDMO log gains during each action.
 * Database and Execute open a new connection on each call, and the import test removes its row
 * before and after, so repeated runs start from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySqlConnector;
using TORVEVIA.CommonComponents.XBackup;
using Xunit;

namespace Backend.Tests
{
	/// <summary>
	/// FrmDBTool and DataImportOut, driven as a user would: operation chosen, path given, 开始 clicked.
	/// </summary>
	public class ToolTests
	{
		/// <summary>
		/// The statements the SQLDMO stand-in logs while the action runs.
		/// </summary>
		internal static string[] SqlDmoLog(Action action)
		{
			string log = Screens.Bin + "sqldmo.log";
			// The log keeps growing across tests, so counting its lines first lets only the lines
			// this action adds be returned; a missing file counts as zero lines.
			int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
			action();
			return File.ReadAllLines(log).Skip(before).ToArray();
		}

		static FrmDBTool OpenTool(bool backup, string source, string target)
		{
			FrmDBTool form = new FrmDBTool();
			// The load handler runs before the controls are set, in the same order as opening the
			// form.
			Screens.Call(form, "FrmMain_Load", null, EventArgs.Empty);
			Screens.Field<RadioButton>(form, "rdoBack").Checked = backup;
			// Exactly one of backup and restore is chosen.
			Screens.Field<RadioButton>(form, "rdoredo").Checked = !backup;
			Screens.Field<TextBox>(form, "txtsource").Text = source;
			Screens.Field<TextBox>(form, "txttarget").Text = target;
			return form;
		}

		static List<string> Start(Form form)
		{
			// Returns the text of every message box shown during the click, in the order shown.
			return Screens.Answering(DialogResult.OK, delegate { Screens.Click(form, "btnStart_Click"); });
		}

		[Fact]
		public void AccessBackupCopiesTheDatabaseFileIntoTheFolder()
		{
			Plans.Reset("live data");
			string folder = Screens.TempDir();
			using (FrmDBTool form = OpenTool(true, "", folder))
			{
				Assert.Equal(16, form.Icon.Width);
				// Backup with an empty source copies the Access file into the target folder, under
				// the name checked below.
				Assert.Equal(new[] { "操作成功！" }, Start(form));
			}
			Assert.Equal("live data", File.ReadAllText(Path.Combine(folder, "telnoto_iQS.mdb")));
		}

		[Fact]
		public void AccessRestoreCopiesTheChosenFileIntoTheDatabaseFolder()
		{
			Plans.Reset("live data");
			string chosen = Path.Combine(Screens.TempDir(), "telnoto_iQS.mdb");
			File.WriteAllText(chosen, "backed up data");
			// Restore takes the chosen source and an empty target, and writes into
			// Plans.AccessFile.
			using (FrmDBTool form = OpenTool(false, chosen, ""))
				Assert.Equal(new[] { "操作成功！" }, Start(form));
			Assert.Equal("backed up data", File.ReadAllText(Plans.AccessFile));
		}

		[Fact]
		public void AMissingFileIsReportedAndNothingIsCopied()
		{
			Plans.Reset("live data");
			string folder = Screens.TempDir();
			using (FrmDBTool form = OpenTool(false, Path.Combine(folder, "none.mdb"), ""))
				Assert.Equal(new[] { "指定的ACCESS数据库不存在！" }, Start(form));
			Assert.Equal("live data", File.ReadAllText(Plans.AccessFile));

			// Removing the Access file tests the backup side's own missing-file message; the
			// finally block recreates the file for the tests that follow.
			File.Delete(Plans.AccessFile);
			try
			{
				using (FrmDBTool form = OpenTool(true, "", folder))
					Assert.Equal(new[] { "指定的ACCESS数据库文件不存在！" }, Start(form));
				// A failed backup leaves the target folder empty.
				Assert.Empty(Directory.GetFiles(folder));
			}
			finally
			{
				Plans.Reset("live data");
			}
		}

		[Fact]
		public void SqlServerBackupAndRestoreGoThroughSqlDmo()
		{
			Screens.UsePlatform("SQLCLIENT");
			// Backup and restore use the same file, so the restore statement names the file the
			// backup wrote.
			string file = Path.Combine(Screens.TempDir(), "iqs.bak");
			string[] backup = SqlDmoLog(delegate
			{
				using (FrmDBTool form = OpenTool(true, file, ""))
					Start(form);
			});
			string[] restore = SqlDmoLog(delegate
			{
				using (FrmDBTool form = OpenTool(false, file, ""))
					Start(form);
			});
			Screens.UsePlatform("OLEDB");

			Assert.Contains(backup, l => l.Contains("connect server=127.0.0.1 login=sa"));
			Assert.Contains(backup, l => l.Contains("backup database [telnoto_iQS] to disk = '" + file + "' with init"));
			Assert.Contains(restore, l => l.Contains("restore database [telnoto_iQS] from disk = '" + file + "' with replace"));
			Assert.Contains(restore, l => l.Contains("disconnect"));
		}

		static MySqlConnection Database()
		{
			// Takes the first ConnectionString= line of settings.ini, cuts off its 17-character
			// key, and removes Provider=MariaDB; because MySqlConnector's builder rejects keys it
			// does not know.
			MySqlConnectionStringBuilder cs = new MySqlConnectionStringBuilder(File.ReadAllLines(Screens.Bin + "settings.ini").First(l => l.StartsWith("ConnectionString=")).Substring(17).Replace("Provider=MariaDB;", ""));
			MySqlConnection conn = new MySqlConnection(cs.ConnectionString);
			conn.Open();
			return conn;
		}

		static void Execute(string sql)
		{
			using (MySqlConnection conn = Database())
				new MySqlCommand(sql, conn).ExecuteNonQuery();
		}

		static DataImportOut OpenImportOut(bool export, string file)
		{
			DataImportOut form = new DataImportOut();
			Screens.Field<RadioButton>(form, "rdoOutput").Checked = export;
			Screens.Field<RadioButton>(form, "rdoInput").Checked = !export;
			Screens.Field<TextBox>(form, "txtsource").Text = file;
			return form;
		}

		[Fact]
		public void ExportWritesAnInsertForEveryRowAndImportBringsDeletedRowsBack()
		{
			// Deleting first lets the insert succeed even if an earlier run left the row behind.
			Execute("delete from T_Base_SysPara where ParaName='BackupTest'");
			// The value holds a quote and a semicolon to test escaping; after the round trip the
			// semicolon comes back in full-width form, as asserted below.
			Execute("insert into T_Base_SysPara values ('BackupTest', 'it''s; here', '2026-03-04 05:06:07', 0)");
			string file = Path.Combine(Screens.TempDir(), "base.qbf");
			string shown;
			using (DataImportOut form = OpenImportOut(true, file))
				shown = Start(form).Single();
			// The success message counts every line in the exported file.
			Assert.Equal("成功导出" + File.ReadAllLines(file).Length + "条数据！", shown);
			string[] lines = File.ReadAllLines(file).Where(l => l.StartsWith("insert into T_Base_SysPara(")).ToArray();
			Assert.Equal(2, lines.Length);
			Assert.All(lines, l => Assert.StartsWith("insert into T_Base_SysPara([ParaName],[ParaValue],[UpdateTime],[Enabled]) values(", l));
			// The file is cut down to those two inserts, so the import counts only them.
			File.WriteAllLines(file, lines);

			Execute("delete from T_Base_SysPara where ParaName='BackupTest'");
			// Trace: there are two inserts; the test row was deleted, so it imports, while the
			// other row still exists and is reported as already present.
			using (DataImportOut form = OpenImportOut(false, file))
				Assert.Equal(new[] { "共计2条数据\r\n成功导入1条数据！\r\n未成功导入1条数据(数据已存在)" }, Start(form));
			using (MySqlConnection conn = Database())
			using (MySqlDataReader row = new MySqlCommand("select ParaValue, UpdateTime, Enabled from T_Base_SysPara where ParaName='BackupTest'", conn).ExecuteReader())
			{
				Assert.True(row.Read());
				Assert.Equal("it's； here", row.GetString(0));
				Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), row.GetDateTime(1));
				// The stored 0 reads back as false.
				Assert.False(row.GetBoolean(2));
			}
			Execute("delete from T_Base_SysPara where ParaName='BackupTest'");
		}

		[Fact]
		public void AWrongExportPathOrAMissingImportFileIsReported()
		{
			string folder = Screens.TempDir();
			// An export path ending in .txt is rejected.
			using (DataImportOut form = OpenImportOut(true, Path.Combine(folder, "base.txt")))
				Assert.Equal(new[] { "指定的数据源文件错误！" }, Start(form));
			using (DataImportOut form = OpenImportOut(false, Path.Combine(folder, "none.qbf")))
				Assert.Equal(new[] { "指定的数据源文件不存在！" }, Start(form));
			// Neither rejected case wrote a file into the folder.
			Assert.Empty(Directory.GetFiles(folder));
		}
	}
}
