/*
 * Backs up and restores the SQL Server database named by strDBName through SQLDMO, using the file
 * path in txtsource and the ServerInfo, UserInfo and PassInfo login. Each method connects with SQL
 * Server authentication, reports progress through Step, and runs its statement against master. Any
 * error is wrapped in a new Exception carrying the original message. In finally, each method sets
 * progress to 100 and disconnects.
 */
using System;
using System.Windows.Forms;

namespace TORVEVIA.CommonComponents.XBackup
{
	public partial class FrmDBTool
	{
		/// <summary>
		/// 通过 SQLDMO 把数据库 strDBName 备份到 txtsource 指定的文件
		/// </summary>
		private void BackupSQL()
		{
			SQLDMO.SQLServerClass server = new SQLDMO.SQLServerClass();
			server.LoginSecure = false;
			server.Connect(ServerInfo, UserInfo, PassInfo);
			try
			{
				this.Step("",40);
				// The name and path pass through RestoreDataBase.QuoteName and QuoteLiteral before
				// being joined into the T-SQL; WITH INIT overwrites the backup sets already in the
				// target file.
				server.Databases.Item("master", "sa").ExecuteWithResults("backup database " + RestoreDataBase.QuoteName(strDBName) + " to disk = '" + RestoreDataBase.QuoteLiteral(this.txtsource.Text) + "' with init", 0);
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("备份数据库失败，错误{0}",ex.Message));
			}
			finally
			{
				this.Step("",100);
				server.DisConnect();
			}
		}

		/// <summary>
		/// 通过 SQLDMO 从 txtsource 指定的文件还原数据库 strDBName；还原前结束该数据库的所有连接
		/// </summary>
		private void revertSQL()
		{
			SQLDMO.SQLServerClass server = new SQLDMO.SQLServerClass();
			server.LoginSecure = false;
			server.Connect(ServerInfo, UserInfo, PassInfo);
			try
			{
				this.Step("",20);
				SQLDMO.QueryResults res = server.EnumProcesses(-1);
				int tSPIDIndex = -1;
				int tDBnameIndex = -1;
				// QueryResults are 1-based, so both loops run from 1 through Columns or Rows
				// inclusive; the SPID and DBNAME positions are found by name rather than assumed.
				for (int i = 1; i <= res.Columns; i++)
				{
					string tcolname = res.get_ColumnName(i);
					if (tcolname.ToUpper().Trim() == "SPID")
						tSPIDIndex = i;
					else if (tcolname.ToUpper().Trim() == "DBNAME")
						tDBnameIndex = i;
				}
				//还原需要独占数据库，先结束该数据库的连接
				for (int i = 1; i <= res.Rows; i++)
				{
					// Database names are compared case-insensitively, so every process on the
					// target database is killed whatever case its name uses.
					if (res.GetColumnString(i, tDBnameIndex).ToUpper() == strDBName.ToUpper())
						server.KillProcess(res.GetColumnLong(i, tSPIDIndex));
				}
				this.Step("",60);
				// "use master" moves this session off the target database, and WITH REPLACE lets
				// the restore overwrite the existing database.
				server.Databases.Item("master", "sa").ExecuteWithResults("use master restore database " + RestoreDataBase.QuoteName(strDBName) + " from disk = '" + RestoreDataBase.QuoteLiteral(this.txtsource.Text) + "' with replace", 0);
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("还原数据库失败，错误{0}",ex.Message));
			}
			finally
			{
				this.Step("",100);
				server.DisConnect();
			}
		}
	}
}
