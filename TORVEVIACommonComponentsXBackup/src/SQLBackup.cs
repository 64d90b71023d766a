/*
 * Dialog that backs up the platform's database with SQLDMO. The user picks a full, differential or
 * log backup with the radio buttons and a target file with btnBrowse. btnOK_Click reads the
 * platform client and server instance id from AppDomain data, asks the platform for the database
 * info, builds the matching BACKUP statement and runs it on master. On success it sets
 * DialogResult to OK; on failure it shows a warning and leaves the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using iCSP.Stub;

namespace TORVEVIA.CommonComponents.XBackup
{
	/// <summary>
	/// SQL Server 数据库备份对话框：选择备份类型和备份文件，通过 SQLDMO 备份平台的数据库。
	/// </summary>
	public class SQLBackup : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rdoBackupType1;
		private System.Windows.Forms.RadioButton rdoBackupType2;
		private System.Windows.Forms.RadioButton rdoBackupType3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public SQLBackup()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// rdoBackupType1 starts checked, so a full backup is the default; btnCancel is the
		/// CancelButton, so Esc closes the dialog with Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rdoBackupType1 = new System.Windows.Forms.RadioButton();
			this.rdoBackupType2 = new System.Windows.Forms.RadioButton();
			this.rdoBackupType3 = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rdoBackupType1);
			this.groupBox1.Controls.Add(this.rdoBackupType2);
			this.groupBox1.Controls.Add(this.rdoBackupType3);
			this.groupBox1.Location = new System.Drawing.Point(12, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(360, 48);
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "备份类型";
			// 
			// rdoBackupType1
			// 
			this.rdoBackupType1.Checked = true;
			this.rdoBackupType1.Location = new System.Drawing.Point(12, 18);
			this.rdoBackupType1.Name = "rdoBackupType1";
			this.rdoBackupType1.Size = new System.Drawing.Size(112, 24);
			this.rdoBackupType1.Text = "数据库-完全(&A)";
			// 
			// rdoBackupType2
			// 
			this.rdoBackupType2.Location = new System.Drawing.Point(128, 18);
			this.rdoBackupType2.Name = "rdoBackupType2";
			this.rdoBackupType2.Size = new System.Drawing.Size(112, 24);
			this.rdoBackupType2.Text = "数据库-差异(&S)";
			// 
			// rdoBackupType3
			// 
			this.rdoBackupType3.Location = new System.Drawing.Point(244, 18);
			this.rdoBackupType3.Name = "rdoBackupType3";
			this.rdoBackupType3.Size = new System.Drawing.Size(100, 24);
			this.rdoBackupType3.Text = "事务日志(&L)";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 68);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 21);
			this.label1.Text = "备份到：";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFile
			// 
			this.txtFile.Location = new System.Drawing.Point(72, 68);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(256, 21);
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(332, 67);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(40, 23);
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(216, 104);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 26);
			this.btnOK.Text = "确  定";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(300, 104);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 26);
			this.btnCancel.Text = "取 消";
			// 
			// SQLBackup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 142);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtFile);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SQLBackup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "数据库备份";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog fileDialog = new SaveFileDialog();
			fileDialog.Filter = "所有文件 (*.*)|*.*";
			// Starts from the current text so an existing path can be adjusted; the filter allows
			// any extension.
			fileDialog.FileName = txtFile.Text;
			if (fileDialog.ShowDialog() == DialogResult.OK)
				txtFile.Text = fileDialog.FileName;
		}

		/// <summary>
		/// 按所选类型把平台的数据库备份到所选文件
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Only an empty or whitespace path is caught here; any other text is left for SQL
			// Server to accept or reject.
			if (txtFile.Text.Trim() == "")
			{
				MessageBox.Show("请选择备份文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			this.Cursor = Cursors.WaitCursor;
			try
			{
				AppDomain domain = AppDomain.CurrentDomain;
				// Both "stub" and "svrInstanceID" must already be in AppDomain data before OK is
				// pressed; the client is cast to IPlatform to reach getDBInfo.
				IPlatformClient cln = (IPlatformClient)domain.GetData("stub");
				IDBInfo dbinfo = ((IPlatform)cln).getDBInfo((string)domain.GetData("svrInstanceID"));
				// The data source from the DB info is used as the database name and is quoted like
				// the file path below.
				string databaseName = RestoreDataBase.QuoteName(dbinfo.getDataSource());
				string file = RestoreDataBase.QuoteLiteral(txtFile.Text.Trim());
				string sql;
				// A differential backup needs an earlier full backup, and a log backup needs a
				// recovery model that keeps the log; otherwise SQL Server raises an error that
				// reaches the catch below.
				if (rdoBackupType2.Checked)	//差异备份
					sql = "backup database " + databaseName + " to disk = '" + file + "' with differential";
				else if (rdoBackupType3.Checked)	//事务日志备份
					sql = "backup log " + databaseName + " to disk = '" + file + "'";
				else	//完全备份
					sql = "backup database " + databaseName + " to disk = '" + file + "'";

				SQLDMO.SQLServerClass server = new SQLDMO.SQLServerClass();
				server.LoginSecure = false;
				server.Connect(dbinfo.getDBMSIP(), dbinfo.getDBUser(), dbinfo.getDBPassword());
				// The inner finally disconnects even when the backup fails, before the outer catch
				// shows the message.
				try
				{
					server.Databases.Item("master", "sa").ExecuteWithResults(sql, 0);
				}
				finally
				{
					server.DisConnect();
				}
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show("备份数据库失败：" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
	}
}
