/*
 * Lets a user restore a SQL Server database either from the backup history recorded on the server
 * or from backup files picked on disk. On load it reads connection details from the hosting
 * platform and queries the backup history for the database. It then fills a combo box with full
 * backups. Choosing one fills a checkable list with that full backup and the differential and log
 * backups based on it. On OK, Restore or RestoreFile connects through SQL-DMO, kills every process
 * using the database, and sends one RESTORE statement per chosen backup, with NORECOVERY on all
 * but the last.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using iCSP.Stub;

namespace TORVEVIA.CommonComponents.XBackup
{
	/// <summary>
	/// Summary description for UcRestoreDatabase.
	/// </summary>
	public class RestoreDataBase : System.Windows.Forms.UserControl
	{	
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.RadioButton File_Enable;
		private System.Windows.Forms.RadioButton All_Enable;
		private System.Windows.Forms.Button btnOK;        
        /// <summary>
        /// Helper whose LoadFileDataView turns a filter and sort order over All_ds into a DataView;
        /// it is used both for the full-backup list and for each selected backup chain.
        /// </summary>
        private RestoreDataview rd = new RestoreDataview();
        /// <summary>
        /// Reassigned on every filter, so it holds whichever view the last handler built; no
        /// handler relies on a view left by another.
        /// </summary>
        private System.Data.DataView All_dv = new DataView();
        /// <summary>
        /// Backup history for databaseName, one row per backup set and media family; loaded by
        /// InitialAll_Restore and filtered again by cmdBuckup_SelectedIndexChanged.
        /// </summary>
        private DataSet All_ds;
        /// <summary>
        /// host, databaseName and password are set in RestoreDataBase_Load only when the platform
        /// reports a SQL client provider; otherwise they stay null for every later query and
        /// restore.
        /// </summary>
        private string host;
        private string databaseName;
        private string password;
        private string remark;
        private System.Windows.Forms.Panel All_panel;
        private System.Windows.Forms.Panel File_Panel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Label label3;        
        private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Each row carries nine sub-items: 0 the checkbox text, 1 the type text, 2 finish date, 3
		/// size, 4 device path, 5 set name, 6 backup_set_id, 7 Position and 8 machine_name. Only
		/// six columns exist, so 6 to 8 are hidden, but Restore reads 7 and 8.
		/// </summary>
		private System.Windows.Forms.ListView lvbackups;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader14;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.ComboBox cmdBuckup;
        private System.Windows.Forms.Button btnDelAll;
        private System.Windows.Forms.Button btnDel;
        private System.Windows.Forms.Button btnSelect;
        /// <summary>
        /// The order of items here is the restore order used by RestoreFile, and the last item
        /// decides the final recovery state.
        /// </summary>
        private System.Windows.Forms.ListView lstBackFiles;
        private System.Windows.Forms.RadioButton rdoBackupType2;
        private System.Windows.Forms.RadioButton rdoBackupType3;
        private System.Windows.Forms.RadioButton rdoBackupType1;
        private System.Windows.Forms.RadioButton rdoRecovery2;
        private System.Windows.Forms.RadioButton rdoRecovery1;
        /// <summary>
        /// Lowercased local machine name, compared with a backup's machine_name. Only backups made
        /// on this machine have their path checked with File.Exists; paths recorded by other
        /// machines are used as they are.
        /// </summary>
        private string HostName = System.Net.Dns.GetHostName().ToLower();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RestoreDataBase()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.File_Enable = new System.Windows.Forms.RadioButton();
            this.All_Enable = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.All_panel = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lvbackups = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader14 = new System.Windows.Forms.ColumnHeader();
            this.cmdBuckup = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.File_Panel = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lstBackFiles = new System.Windows.Forms.ListView();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.rdoRecovery2 = new System.Windows.Forms.RadioButton();
            this.rdoRecovery1 = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.rdoBackupType2 = new System.Windows.Forms.RadioButton();
            this.rdoBackupType3 = new System.Windows.Forms.RadioButton();
            this.rdoBackupType1 = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.btnDelAll = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.All_panel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.File_Panel.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(556, 370);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 24);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "取 消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // File_Enable
            // 
            this.File_Enable.Location = new System.Drawing.Point(152, 10);
            this.File_Enable.Name = "File_Enable";
            this.File_Enable.Size = new System.Drawing.Size(88, 24);
            this.File_Enable.TabIndex = 10;
            this.File_Enable.Text = "从设备(&M)";
            this.File_Enable.CheckedChanged += new System.EventHandler(this.File_Enable_CheckedChanged);
            // 
            // All_Enable
            // 
            this.All_Enable.Checked = true;
            this.All_Enable.Location = new System.Drawing.Point(56, 10);
            this.All_Enable.Name = "All_Enable";
            this.All_Enable.Size = new System.Drawing.Size(88, 24);
            this.All_Enable.TabIndex = 9;
            this.All_Enable.TabStop = true;
            this.All_Enable.Text = "数据库(&D)";
            this.All_Enable.CheckedChanged += new System.EventHandler(this.All_Enable_CheckedChanged);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(488, 370);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(64, 24);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "确  定";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // All_panel
            // 
            this.All_panel.Controls.Add(this.groupBox1);
            this.All_panel.Location = new System.Drawing.Point(8, 40);
            this.All_panel.Name = "All_panel";
            this.All_panel.Size = new System.Drawing.Size(616, 312);
            this.All_panel.TabIndex = 14;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lvbackups);
            this.groupBox1.Controls.Add(this.cmdBuckup);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(616, 312);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "参数";
            // 
            // lvbackups
            // 
            this.lvbackups.CheckBoxes = true;
            this.lvbackups.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader14});
            this.lvbackups.FullRowSelect = true;
            this.lvbackups.GridLines = true;
            this.lvbackups.HideSelection = false;
            this.lvbackups.Location = new System.Drawing.Point(8, 40);
            this.lvbackups.Name = "lvbackups";
            this.lvbackups.Size = new System.Drawing.Size(600, 264);
            this.lvbackups.TabIndex = 63;
            this.lvbackups.View = System.Windows.Forms.View.Details;
            this.lvbackups.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvbackups_ItemCheck);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "还原";
            this.columnHeader1.Width = 46;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "类型";
            this.columnHeader2.Width = 93;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "备份集日期";
            this.columnHeader3.Width = 88;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "大小";
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader4.Width = 62;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "还原自";
            this.columnHeader5.Width = 163;
            // 
            // columnHeader14
            // 
            this.columnHeader14.Text = "备份集名称";
            this.columnHeader14.Width = 144;
            // 
            // cmdBuckup
            // 
            this.cmdBuckup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmdBuckup.Location = new System.Drawing.Point(136, 16);
            this.cmdBuckup.Name = "cmdBuckup";
            this.cmdBuckup.Size = new System.Drawing.Size(360, 20);
            this.cmdBuckup.TabIndex = 62;
            this.cmdBuckup.SelectedIndexChanged += new System.EventHandler(this.cmdBuckup_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(122, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "要还原的第一个备份:";
            // 
            // File_Panel
            // 
            this.File_Panel.Controls.Add(this.groupBox2);
            this.File_Panel.Location = new System.Drawing.Point(8, 40);
            this.File_Panel.Name = "File_Panel";
            this.File_Panel.Size = new System.Drawing.Size(616, 312);
            this.File_Panel.TabIndex = 15;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lstBackFiles);
            this.groupBox2.Controls.Add(this.groupBox4);
            this.groupBox2.Controls.Add(this.groupBox3);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.btnDelAll);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.btnDel);
            this.groupBox2.Controls.Add(this.btnSelect);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(616, 312);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "参数";
            // 
            // lstBackFiles
            // 
            this.lstBackFiles.Location = new System.Drawing.Point(96, 16);
            this.lstBackFiles.MultiSelect = false;
            this.lstBackFiles.Name = "lstBackFiles";
            this.lstBackFiles.Size = new System.Drawing.Size(416, 112);
            this.lstBackFiles.TabIndex = 12;
            this.lstBackFiles.View = System.Windows.Forms.View.List;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.rdoRecovery2);
            this.groupBox4.Controls.Add(this.rdoRecovery1);
            this.groupBox4.Location = new System.Drawing.Point(96, 224);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(416, 64);
            this.groupBox4.TabIndex = 11;
            this.groupBox4.TabStop = false;
            // 
            // rdoRecovery2
            // 
            this.rdoRecovery2.Location = new System.Drawing.Point(8, 32);
            this.rdoRecovery2.Name = "rdoRecovery2";
            this.rdoRecovery2.Size = new System.Drawing.Size(376, 24);
            this.rdoRecovery2.TabIndex = 6;
            this.rdoRecovery2.Text = "使数据库不再运行,但能还原其它事务日志。";
            // 
            // rdoRecovery1
            // 
            this.rdoRecovery1.Checked = true;
            this.rdoRecovery1.Location = new System.Drawing.Point(8, 8);
            this.rdoRecovery1.Name = "rdoRecovery1";
            this.rdoRecovery1.Size = new System.Drawing.Size(376, 24);
            this.rdoRecovery1.TabIndex = 5;
            this.rdoRecovery1.TabStop = true;
            this.rdoRecovery1.Text = "使数据库可以继续运行,但无法还原其它事务日志。";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rdoBackupType2);
            this.groupBox3.Controls.Add(this.rdoBackupType3);
            this.groupBox3.Controls.Add(this.rdoBackupType1);
            this.groupBox3.Location = new System.Drawing.Point(96, 136);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(416, 88);
            this.groupBox3.TabIndex = 10;
            this.groupBox3.TabStop = false;
            // 
            // rdoBackupType2
            // 
            this.rdoBackupType2.Location = new System.Drawing.Point(8, 32);
            this.rdoBackupType2.Name = "rdoBackupType2";
            this.rdoBackupType2.Size = new System.Drawing.Size(144, 24);
            this.rdoBackupType2.TabIndex = 6;
            this.rdoBackupType2.Text = "数据库-差异(&S)";
            // 
            // rdoBackupType3
            // 
            this.rdoBackupType3.Location = new System.Drawing.Point(8, 56);
            this.rdoBackupType3.Name = "rdoBackupType3";
            this.rdoBackupType3.Size = new System.Drawing.Size(144, 24);
            this.rdoBackupType3.TabIndex = 7;
            this.rdoBackupType3.Text = "事务日志(&L)";
            // 
            // rdoBackupType1
            // 
            this.rdoBackupType1.Checked = true;
            this.rdoBackupType1.Location = new System.Drawing.Point(8, 8);
            this.rdoBackupType1.Name = "rdoBackupType1";
            this.rdoBackupType1.Size = new System.Drawing.Size(144, 24);
            this.rdoBackupType1.TabIndex = 5;
            this.rdoBackupType1.TabStop = true;
            this.rdoBackupType1.Text = "数据库-完全(&A)";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 232);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 17);
            this.label6.TabIndex = 9;
            this.label6.Text = "恢复完成状态:";
            // 
            // btnDelAll
            // 
            this.btnDelAll.Location = new System.Drawing.Point(520, 104);
            this.btnDelAll.Name = "btnDelAll";
            this.btnDelAll.Size = new System.Drawing.Size(64, 24);
            this.btnDelAll.TabIndex = 8;
            this.btnDelAll.Text = "全部删除";
            this.btnDelAll.Click += new System.EventHandler(this.btnDelAll_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(33, 152);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(60, 17);
            this.label5.TabIndex = 4;
            this.label5.Text = "还原类型:";
            // 
            // btnDel
            // 
            this.btnDel.Location = new System.Drawing.Point(520, 76);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(64, 24);
            this.btnDel.TabIndex = 3;
            this.btnDel.Text = "删除";
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(520, 48);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(64, 24);
            this.btnSelect.TabIndex = 2;
            this.btnSelect.Text = "选择";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(58, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 17);
            this.label4.TabIndex = 0;
            this.label4.Text = "设备:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 360);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(384, 48);
            this.label2.TabIndex = 16;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(408, 370);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(64, 24);
            this.btnAdd.TabIndex = 17;
            this.btnAdd.Text = "新增";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 17);
            this.label3.TabIndex = 18;
            this.label3.Text = "还原:";
            // 
            // RestoreDataBase
            // 
            this.Controls.Add(this.All_panel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.File_Enable);
            this.Controls.Add(this.All_Enable);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.File_Panel);
            this.Name = "RestoreDataBase";
            this.Size = new System.Drawing.Size(632, 413);
            this.Load += new System.EventHandler(this.RestoreDataBase_Load);
            this.All_panel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.File_Panel.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
	
		#endregion

        #region 事件
        /// <summary>
        /// Validates the selection for the active mode, then runs Restore or RestoreFile while the
        /// control is disabled and a Wait form is shown. An exception from the restore is reported
        /// as a failure message instead of propagating.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // In database mode at least one row must be checked and the user must confirm.
            // Answering No returns before anything is disabled.
            if (All_Enable.Checked)
            {
                bool isItemChecked = false;
                foreach (ListViewItem item in lvbackups.Items)
                {
                    if (item.Checked)
                    {
                          isItemChecked = true;
                          break;
                     }
                }
                if (isItemChecked == false)
                {
                    MessageBox.Show("请选择要还原的备份文件！","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
                    return;
                }
                if (MessageBox.Show("确定使用所选择的备份文件还原数据库吗？", "询问...", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No ) return;
            }
            // In device mode only a non-empty file list is required, and no confirmation is asked.
            if (File_Enable.Checked)
            {
                if (lstBackFiles.Items.Count <= 0)
                {
                    MessageBox.Show("请选择要还原的备份文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            // The restore runs synchronously on the UI thread, so disabling the control blocks
            // further clicks. Refresh paints the Wait form before the thread is busy.
            this.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            Wait waitForm = new Wait();
            waitForm.Message = "数据库(" + databaseName + ") 正在恢复中，请稍侯......";
            waitForm.Show();
            waitForm.Refresh();

            try
            {
                // The two mode radio buttons share this control as parent, so only one of them is
                // checked and one restore path runs.
                if(All_Enable.Checked == true )
                {
                    Restore();
                }
                if ( File_Enable.Checked == true)
                {
                    RestoreFile();
                }
                this.Enabled = true;
                this.Cursor = Cursors.Default;
                waitForm.Close();
                MessageBox.Show(this,"恢复数据库(" + databaseName + ")成功!","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
            }
            catch(Exception ex)
            {
                waitForm.Close();
                this.Enabled = true;
                this.Cursor = Cursors.Default;
                MessageBox.Show(this, "还原数据库(" + databaseName + ")失败：" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                waitForm.Close();
                this.Cursor = Cursors.Default;
                this.Enabled = true;
            }

        }

        /// <summary>
        /// Wraps a name in brackets for T-SQL and doubles any closing bracket inside it, so a]b
        /// becomes [a]]b]. A null name gives [].
        /// </summary>
        internal static string QuoteName(string name)
        {
            return "[" + (name == null ? "" : name.Replace("]", "]]")) + "]";
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a T-SQL string literal, for example
        /// O'Neil becomes O''Neil. The caller supplies the surrounding quotes, and null gives an
        /// empty string.
        /// </summary>
        internal static string QuoteLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Restores the checked rows of lvbackups in list order. Each row uses the path, position
        /// and type stored in its sub-items.
        /// </summary>
        private void Restore()
        {
            string position, recoveryOption, backupPath, restoreSql;
            // Uses SQL Server authentication (LoginSecure false) with the sa login and the
            // platform password. The connection is closed in the finally block.
            SQLDMO.SQLServerClass server = new SQLDMO.SQLServerClass();
            server.LoginSecure = false;
            server.Connect(host, "sa", password);

            try
            {
                // EnumProcesses(-1) lists all server processes. The 1-based column positions of
                // SPID and DBNAME are looked up by name rather than assumed.
                SQLDMO.QueryResults res = server.EnumProcesses(-1);

                int tSPIDIndex = -1;
                int tDBnameIndex = -1;


                for (int i = 1; i <= res.Columns; i++)
                {
                    string tcolname = res.get_ColumnName(i);
                    if (tcolname.ToUpper().Trim() == "SPID")
                        tSPIDIndex = i;
                    else if (tcolname.ToUpper().Trim() == "DBNAME")
                        tDBnameIndex = i;

                    if (tSPIDIndex != -1 && tDBnameIndex != -1)
                    {
                        break;
                    }
                }//end for i

                // Every session on the target database is killed so the RESTORE can get exclusive
                // access. The database name is compared without regard to case.
                for (int i = 1; i <= res.Rows; i++)
                {
                    int spid = res.GetColumnLong(i, tSPIDIndex);
                    string dbname = res.GetColumnString(i, tDBnameIndex);
 
                    if (dbname.ToUpper() == databaseName.ToUpper())
                        server.KillProcess(spid);
                }
                //还原数据库
                //循环恢复选中的备份文件
                ListViewItem importItem;
                bool laterRowChecked = false;
                // Checked rows are restored top to bottom. That is the order
                // cmdBuckup_SelectedIndexChanged builds: the full backup first, then later backups
                // by finish date.
                for (int i = 0; i < lvbackups.Items.Count; i++)
                {
                    importItem = lvbackups.Items[i];
                    if (importItem.Checked)
                    {
                        position = importItem.SubItems[7].Text;
                        backupPath = importItem.SubItems[4].Text;
                        // A backup made on this machine whose file no longer exists is skipped
                        // rather than failing the run.
                        if (importItem.SubItems[8].Text.ToLower() == HostName && !System.IO.File.Exists(backupPath))
                        { 
                            continue;
                        }
                        restoreSql = "";
                        recoveryOption = "";
                        laterRowChecked = false;
                        // Only the last checked row gets RECOVERY, and earlier ones get NORECOVERY
                        // so that later backups can still be applied. With rows 0, 1 and 2
                        // checked, rows 0 and 1 use norecovery and row 2 uses recovery.
                        for (int j = i + 1; j < lvbackups.Items.Count; j++)
                        {
                            if (lvbackups.Items[j].Checked)
                            {
                                laterRowChecked = true;
                                break;
                            }
                        }
                        if (!laterRowChecked)
                            recoveryOption = "recovery";
                        else
                            recoveryOption = "norecovery";
                        // These case labels must match the type texts written in
                        // cmdBuckup_SelectedIndexChanged exactly. An unmatched type such as "未知"
                        // leaves restoreSql empty and still sends it to the server.
                        switch (importItem.SubItems[1].Text.Trim())
                        {
                            case "完全备份":
                                // The database name is bracket-quoted and the path is escaped by
                                // doubling its single quotes. position is the backup set's
                                // Position and selects which set within the device to restore.
                                restoreSql = @"use master restore database " + QuoteName(databaseName) + " from disk  = '" + QuoteLiteral(backupPath) +
                                    "'  with " + recoveryOption  + ", file =" + position + "";
                                break;
                            // A differential set uses the same RESTORE DATABASE statement; the
                            // server applies it on top of the full backup left in NORECOVERY.
                            case "增量备份":
                                restoreSql = @"use master restore database " + QuoteName(databaseName) + " from disk  = '" + QuoteLiteral(backupPath) +
                                    "'  with " + recoveryOption  + ", file =" + position + "";
                                break;
                            // Log backups use RESTORE LOG with the same recovery and file options.
                            case "日志备份":
                                restoreSql = @"use master restore log " + QuoteName(databaseName) + " from disk  = '" + QuoteLiteral(backupPath) +
                                    "'  with " + recoveryOption + ", file =" + position + "";
                                break;
                            default:
                                break;
                        }
                        // Each statement runs in the context of master. An exception stops the
                        // loop and leaves the database as the statements so far left it.
                        server.Databases.Item("master", "sa").ExecuteWithResults(restoreSql, 0);
                    }
                }


            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // DisConnect runs whether the restore succeeded or threw.
                server.DisConnect();
            }
        }



        //还原文件备份
        private void RestoreFile()
        {
            // Restores the files in lstBackFiles in list order. The restore kind comes from the
            // three type radio buttons and applies to every file alike.
            string restoreSql, recoveryOption, backupPath;
            SQLDMO.SQLServerClass server = new SQLDMO.SQLServerClass();
            server.LoginSecure = false;
            server.Connect(host, "sa", password);

            try
            {
                // Same process lookup and kill as in Restore, so the database is free before the
                // first statement.
                SQLDMO.QueryResults res = server.EnumProcesses(-1);

                int tSPIDIndex = -1;
                int tDBnameIndex = -1;


                for (int i = 1; i <= res.Columns; i++)
                {
                    string tcolname = res.get_ColumnName(i);
                    if (tcolname.ToUpper().Trim() == "SPID")
                        tSPIDIndex = i;
                    else if (tcolname.ToUpper().Trim() == "DBNAME")
                        tDBnameIndex = i;

                    if (tSPIDIndex != -1 && tDBnameIndex != -1)
                    {
                        break;
                    }
                }//end for i

                for (int i = 1; i <= res.Rows; i++)
                {
                    int spid = res.GetColumnLong(i, tSPIDIndex);
                    string dbname = res.GetColumnString(i, tDBnameIndex);

                    if (dbname.ToUpper() == databaseName.ToUpper())
                        server.KillProcess(spid);
                }
                //还原数据库
                //循环恢复选中的备份文件
                ListViewItem importItem;
                for (int i = 0; i < lstBackFiles.Items.Count; i++)
                {
                    importItem = lstBackFiles.Items[i];
                   
                    backupPath = importItem.Text;
                    
                    recoveryOption = "";
                    // With three files, the first two get norecovery. The third gets recovery if
                    // rdoRecovery1 is checked, or norecovery if rdoRecovery2 is, which leaves the
                    // database able to take further log restores.
                    if (i == lstBackFiles.Items.Count - 1)	//是最后一选择
                    {	//是最后一个要恢复的文件
                        if (rdoRecovery1.Checked)
                            recoveryOption = "recovery";
                        else
                            recoveryOption = "norecovery";
                    }
                    else
                    {	//不是最后一个要恢复的文件,
                        recoveryOption = "norecovery";
                    }

                    restoreSql = "";
                    // The type radio buttons share groupBox3, so only one of these three blocks
                    // sets restoreSql. No file clause is given, so each file is read at the
                    // server's default position, its first backup set.
                    if (rdoBackupType1.Checked)
                    {	//完全恢复
                        restoreSql = @"use master restore database " + QuoteName(databaseName) + " from disk  = '" + QuoteLiteral(backupPath) +
                            "'  with " + recoveryOption  + "";
                    }
                    if (rdoBackupType2.Checked)
                    {	//差异备份恢复
                        restoreSql = @"use master restore database " + QuoteName(databaseName) + " from disk  = '" + QuoteLiteral(backupPath) +
                            "'  with " + recoveryOption + "";
                    }
                    if (rdoBackupType3.Checked)
                    {	//事务日志恢复
                        restoreSql = @"use master restore log " + QuoteName(databaseName) + " from disk  = '" + QuoteLiteral(backupPath) +
                            "'  with " + recoveryOption + "";
                    }

                    // Runs in the context of master. A failure on one file stops the remaining
                    // files.
                    server.Databases.Item("master", "sa").ExecuteWithResults(restoreSql, 0);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                server.DisConnect();
            }
        }

        /// <summary>
        /// ParentForm is null when the control is not hosted on a form; the exception from that
        /// case is ignored.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.ParentForm.Close();
            }
            catch { }
        }

        #endregion
        /// <summary>
        /// All_panel and File_Panel occupy the same bounds, so each radio button shows its own
        /// panel and the other button's handler hides the other panel.
        /// </summary>
        private void File_Enable_CheckedChanged(object sender, System.EventArgs e)
        {
            File_Panel.Visible = ((RadioButton)sender).Checked;
        }

        private void All_Enable_CheckedChanged(object sender, System.EventArgs e)
        {
            All_panel.Visible = ((RadioButton)sender).Checked;
        }

        /// <summary>
        /// Rebuilds the combo box of full backups from the server's history and then fills
        /// lvbackups for the first entry.
        /// </summary>
        private void InitialAll_Restore()
        {
            lvbackups.Items.Clear();
            // The handler is detached while DataSource is replaced, so binding the new list does
            // not fire it against half-built state. It is re-attached afterwards.
            cmdBuckup.SelectedIndexChanged -= new EventHandler(cmdBuckup_SelectedIndexChanged);

            All_ds = new System.Data.DataSet();
            RestoreAccess dm = new RestoreAccess();
            // Queries the server's backup history (backupset joined to backupmediafamily) for this
            // database. The name is escaped with QuoteLiteral inside the quoted literal.
            All_ds.Merge(dm.DataSetLoad("backupset", @"select backup_set_id,backupmediafamily.physical_device_name,backup_start_date,backup_finish_date,position,backup_size,Type,server_name,machine_name,first_lsn,last_lsn,checkpoint_lsn,database_backup_lsn,name,database_creation_date from backupset left join backupmediafamily on backupset.media_set_id = backupmediafamily.media_set_id   where [database_name] = '" + QuoteLiteral(databaseName) + "' ", host, password));
            
            ArrayList backupSets = new ArrayList();
            State st;
            string phd = "";
            // When history exists, only full backups (Type 'D') become combo entries. Each entry's
            // display text is the finish date formatted yyyy-MM-dd HH:mm:ss, a dash and the set
            // name, and its value is backup_set_id. If rows exist but none qualify, the combo ends
            // up empty.
            if (All_ds.Tables[0].Rows.Count > 0)
            {
                All_dv = rd.LoadFileDataView(All_ds, "Type = 'D'", "");
                for (int i = 0; i < All_dv.Count; i++)
                {
                    phd = All_dv[i]["physical_device_name"].ToString();
                    if (All_dv[i]["machine_name"].ToString().ToLower() == HostName && !System.IO.File.Exists(phd))
                        continue;
                    st = new State(((DateTime)All_dv[i]["backup_finish_date"]).ToString("yyyy-MM-dd HH:mm:ss") + "-" + All_dv[i]["name"].ToString(), All_dv[i]["backup_set_id"].ToString());
                    backupSets.Add(st);
                }
            }
            else
            {
                // With no history at all, a single 空 entry with value -1 is added, which
                // cmdBuckup_SelectedIndexChanged treats as nothing to show.
                st = new State("空", "-1");
                backupSets.Add(st);
            }


            cmdBuckup.DataSource = backupSets;
            cmdBuckup.DisplayMember = "LongName";
            cmdBuckup.ValueMember = "ShortName";
            cmdBuckup.SelectedIndexChanged += new EventHandler(cmdBuckup_SelectedIndexChanged);

            // Setting SelectedIndex to 0 raises no event if binding already selected index 0, so
            // the handler is also called directly to fill lvbackups.
            if (cmdBuckup.Items.Count > 0)
            {
                cmdBuckup.SelectedIndex = 0;
                cmdBuckup_SelectedIndexChanged(null, null);
            }
        }

        private void RestoreDataBase_Load(object sender, EventArgs e)
        {
            try
            {
                AppDomain myDomain = AppDomain.CurrentDomain;
                // The platform client and server instance id are read from AppDomain data under
                // the keys stub and svrInstanceID, which the hosting application has to set before
                // this control loads.
                IPlatformClient myApp = (IPlatformClient)myDomain.GetData("stub");
                string svrInstanceID = (String)myDomain.GetData("svrInstanceID");
                IDBInfo dbInfo = (myApp as IPlatform).getDBInfo(svrInstanceID);
                // Connection details are read only for the SQL client provider. The rest of the
                // load still runs for other providers.
                if (dbInfo.getDBMSProvider() == dbInfo.DBMSPROVIDER_SQLCLIENT)
                {
                    host = dbInfo.getDBMSIP();
                    databaseName = dbInfo.getDataSource();
                    password = dbInfo.getDBPassword();
                    remark = "iQS数据库备份";
                }

                    label2.Text = "数据库：" + host + "-" + databaseName;
                    cmdBuckup.Items.Clear();
                    // Starts in database mode, with File_Panel hidden behind the same bounds as
                    // All_panel.
                    All_Enable.Checked = true;
                    All_panel.Visible = true;
                    File_Panel.Visible = false;
                    InitialAll_Restore();
            }
            catch (Exception ex)
            {
                MessageBox.Show("加载失败：" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            // After a new backup is made in SQLBackup and confirmed with OK, the history is
            // reloaded so the new set appears in the combo box.
            SQLBackup backupDialog = new SQLBackup();
            if (backupDialog.ShowDialog() == DialogResult.OK) InitialAll_Restore();
        }

        /// <summary>
        /// Fills lvbackups with the chosen full backup followed by the backups based on it.
        /// </summary>
        private void cmdBuckup_SelectedIndexChanged(object sender, EventArgs e)
        {


            // Any exception is swallowed and leaves whatever items were already added.
            try
            {
                string phd = "";
                lvbackups.Items.Clear();
                // The -1 value marks the 空 placeholder, so the list stays empty.
                if (cmdBuckup.SelectedValue.ToString() == "-1") return;
                // Gets the rows of the chosen set sorted by finish date. The first row describes
                // the full backup and becomes the first list item; if its file is local and
                // missing, the list stays empty.
                All_dv = rd.LoadFileDataView(All_ds, "backup_set_id = '" + cmdBuckup.SelectedValue.ToString() + "'", "backup_finish_date");
                if (All_dv.Count > 0)
                {
                    phd = All_dv[0]["physical_device_name"].ToString();
                    if (All_dv[0]["machine_name"].ToString().ToLower() == HostName && !System.IO.File.Exists(phd)) return;
                    ListViewItem newItem = new ListViewItem();
                    newItem.Text = "";
                    // These type texts must match the case labels in Restore and
                    // lvbackups_ItemCheck. Any other type code shows as 未知.
                    switch (All_dv[0]["type"].ToString().ToUpper().Trim())
                    {
                        case "D": newItem.SubItems.Add("完全备份"); break;
                        case "I": newItem.SubItems.Add("增量备份"); break;
                        case "L": newItem.SubItems.Add("日志备份"); break;
                        default: newItem.SubItems.Add("未知"); break;
                    }
                    newItem.SubItems.Add(((DateTime)All_dv[0]["backup_finish_date"]).ToString("yyyy-MM-dd HH:mm:ss"));
                    newItem.SubItems.Add(All_dv[0]["backup_size"].ToString());
                    newItem.SubItems.Add(All_dv[0]["physical_device_name"].ToString());
                    newItem.SubItems.Add(All_dv[0]["name"].ToString());
                    newItem.SubItems.Add(All_dv[0]["backup_set_id"].ToString());
                    newItem.SubItems.Add(All_dv[0]["Position"].ToString());
                    newItem.SubItems.Add(All_dv[0]["machine_name"].ToString());
                    lvbackups.Items.Add(newItem);


                    // Differential and log backups whose database_backup_lsn equals this full
                    // backup's checkpoint_lsn belong to its chain. They are appended in
                    // finish-date order, and local rows with missing files are left out.
                    All_dv = rd.LoadFileDataView(All_ds, "database_backup_lsn = '" + All_dv[0]["checkpoint_lsn"].ToString() + "'", "backup_finish_date");
                    if (All_dv.Count > 0)
                    {

                        for (int i = 0; i < All_dv.Count; i++)
                        {
                            phd = All_dv[i]["physical_device_name"].ToString();
                            if (All_dv[i]["machine_name"].ToString().ToLower() == HostName && !System.IO.File.Exists(phd))
                                continue;


                            newItem = new ListViewItem();
                            newItem.Text = "";
                            switch (All_dv[i]["type"].ToString().ToUpper().Trim())
                            {
                                case "D": newItem.SubItems.Add("完全备份"); break;
                                case "I": newItem.SubItems.Add("增量备份"); break;
                                case "L": newItem.SubItems.Add("日志备份"); break;
                                default: newItem.SubItems.Add("未知"); break;
                            }
                            newItem.SubItems.Add(((DateTime)All_dv[i]["backup_finish_date"]).ToString("yyyy-MM-dd HH:mm:ss"));
                            newItem.SubItems.Add(All_dv[i]["backup_size"].ToString());
                            newItem.SubItems.Add(All_dv[i]["physical_device_name"].ToString());
                            newItem.SubItems.Add(All_dv[i]["name"].ToString());
                            newItem.SubItems.Add(All_dv[i]["backup_set_id"].ToString());
                            newItem.SubItems.Add(All_dv[i]["Position"].ToString());
                            newItem.SubItems.Add(All_dv[i]["machine_name"].ToString());
                            lvbackups.Items.Add(newItem);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the checked rows a usable chain. Checking a differential or log row also checks
        /// every row above it up to and including the nearest full backup. For rows full, log1,
        /// log2, log3, checking log2 checks log1 and the full row, and the framework then applies
        /// the check to log2 itself, so rows 0 to 2 are restored.
        /// </summary>
        private void lvbackups_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Setting Checked in code raises ItemCheck again, so the handler detaches itself until
            // the finally block re-attaches it.
            lvbackups.ItemCheck -= new ItemCheckEventHandler(lvbackups_ItemCheck);
            try
            {
                if (e.NewValue == CheckState.Checked)
                {
                    // Clears every check first, so a new selection replaces the old chain instead
                    // of adding to it.
                    for (int i = 0; i < lvbackups.Items.Count; i++)
                        lvbackups.Items[i].Checked = false;
                    switch (lvbackups.Items[e.Index].SubItems[1].Text.Trim())
                    {
                        case "完全备份": lvbackups.Items[e.Index].Checked = true; break;
                        case "增量备份":
                            if (e.Index >= 1)
                            {
                                for (int i = e.Index - 1; i >= 0; i--)
                                {
                                    lvbackups.Items[i].Checked = true;
                                    if (lvbackups.Items[i].SubItems[1].Text.Trim() == "完全备份") break;
                                }
                            }
                            break;
                        case "日志备份":
                            if (e.Index >= 1)
                            {
                                for (int i = e.Index - 1; i >= 0; i--)
                                {
                                    lvbackups.Items[i].Checked = true;
                                    if (lvbackups.Items[i].SubItems[1].Text.Trim() == "完全备份") break;
                                }
                            }
                            break;

                    }
                }
                else
                {
                    // Unchecking the full backup unchecks every row, since later backups cannot be
                    // restored without it. Unchecking any other row affects only that row.
                    if (lvbackups.Items[e.Index].SubItems[1].Text.Trim() == "完全备份")
                        for (int i = 0; i < lvbackups.Items.Count; i++)
                            lvbackups.Items[i].Checked = false;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            finally
            {
                lvbackups.ItemCheck += new ItemCheckEventHandler(lvbackups_ItemCheck);
            }

        }

        /// <summary>
        /// Appends the chosen files to lstBackFiles without checking for duplicates. The resulting
        /// list order is the restore order.
        /// </summary>
        private void btnSelect_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "所有文件 (*.*)|*.*";
            fileDialog.RestoreDirectory = true;
            fileDialog.Multiselect = true;//允许多选
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                foreach (string f in fileDialog.FileNames )
                {
                    lstBackFiles.Items.Add(f);
                }
            }
        }

        /// <summary>
        /// MultiSelect is off, so at most one item is selected and removed.
        /// </summary>
        private void btnDel_Click(object sender, System.EventArgs e)
        {
            if (lstBackFiles.SelectedItems.Count <= 0) return;
            lstBackFiles.Items.Remove(lstBackFiles.SelectedItems[0]);
        }

        private void btnDelAll_Click(object sender, System.EventArgs e)
        {
            lstBackFiles.Items.Clear();
        }

        /// <summary>
        /// Display/value pair bound to cmdBuckup: LongName is shown and ShortName holds the
        /// backup_set_id, or -1 for the placeholder.
        /// </summary>
        public class State
        {
            string myShortName;		// listbox item's saved value
            string myLongName;		// listbox item's display text
            public State(string strLongName, string strShortName)
            {
                myShortName = strShortName;
                myLongName = strLongName;
            }

            public string ShortName
            {
                get
                {
                    return myShortName;
                }
            }
            public string LongName
            {
                get
                {
                    return myLongName;
                }
            }

            /// <summary>
            /// Combines both names. The combo box shows LongName instead because DisplayMember is
            /// set.
            /// </summary>
            public override string ToString()
            {
                return (ShortName + " - " + LongName);
            }
        } // End class state

    }
}
