/*
 * Shows a dialog that sets up a full backup of the Access database the platform reports, either as
 * a recurring Windows scheduled task or as an immediate manual copy. On load it reads the data
 * source from the platform stub stored in the AppDomain, and Init then selects automatic mode,
 * whose handler enables the daily, weekly and monthly choices and their panels. Confirming runs
 * All_SetUp, which checks the mode, period and location before All_Backup adds a Task element
 * describing the plan to the XML plan document from RestoreAccess and saves it. In automatic mode
 * All_Backup also registers a scheduled task that runs DBBackupPlan.exe with the task's name. In
 * manual mode it copies the database file, or stores it compressed and Base64-encoded inside the
 * XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using TaskScheduler;
using iCSP.Stub;
using ORMapping.Utils;
using ICSharpCode.SharpZipLib.Zip;

namespace TORVEVIA.CommonComponents.XBackup
{
	/// <summary>
	/// Modal settings form. buttonOK sets DialogResult OK only after a backup plan has been
	/// written, and buttonCancel sets Cancel.
	/// </summary>
	public class AccessBackup : System.Windows.Forms.Form
	{
		#region		变量定义

		private System.Windows.Forms.TabPage backup_all;
		private System.Windows.Forms.TabPage backup_Device;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Panel All_Day;
		private System.Windows.Forms.DateTimePicker All_PerDay_Time;
		private System.Windows.Forms.Panel All_Month;
		private System.Windows.Forms.CheckBox All_PerMonth_LastDay;
		private System.Windows.Forms.DateTimePicker All_PerMonth_Time;
		private System.Windows.Forms.NumericUpDown All_PerMonth_Day;
		private System.Windows.Forms.RadioButton All_PerWeek;
		private System.Windows.Forms.RadioButton All_PerMonth;
		private System.Windows.Forms.RadioButton All_PerDay;
		private System.Windows.Forms.Panel All_Week;
		private System.Windows.Forms.CheckBox All_PerWeek_7;
		private System.Windows.Forms.CheckBox All_PerWeek_6;
		private System.Windows.Forms.CheckBox All_PerWeek_5;
		private System.Windows.Forms.CheckBox All_PerWeek_4;
		private System.Windows.Forms.CheckBox All_PerWeek_3;
		private System.Windows.Forms.CheckBox All_PerWeek_2;
		private System.Windows.Forms.CheckBox All_PerWeek_1;
		private System.Windows.Forms.DateTimePicker All_PerWeek_Time;
		private System.Windows.Forms.CheckBox Dif_PerMonth_LastDay;
		private System.Windows.Forms.CheckBox Log_PerMonth_LastDay;
		private System.Windows.Forms.Button All_Browse;
		private System.Windows.Forms.TextBox All_Location;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton All_Auto;
		private System.Windows.Forms.RadioButton All_Manu;
		/// <summary>
		/// Supplies the plan document, unique task names, the version string, compression and the
		/// path the plan XML is saved to.
		/// </summary>
		private RestoreAccess objRestoreAccess=new RestoreAccess();
		/// <summary>
		/// The connection fields below are filled in Backup_Load only when the provider is OLEDB.
		/// Otherwise they stay null.
		/// </summary>
		private string Name;
        private string password;
        private string databaseName;
        private string remark;
        private string computerName;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Reset to false on each OK click, and set true once All_SetUp has accepted the backup
		/// mode.
		/// </summary>
		private bool All_bol=false;
		/// <summary>
		/// Set true by the change handlers below whenever a backup setting is edited.
		/// </summary>
		private bool All_HasChanged=false;
		private string All_JobName="";
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton rdo_Auto;
		private System.Windows.Forms.RadioButton rdo_Fix;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.RadioButton rdo_File;
		private System.Windows.Forms.RadioButton rdo_Resource;
		private System.Windows.Forms.Panel pn_file;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;

		#endregion 变量定义


		#region		初始化及销毁

		public AccessBackup()
		{
			InitializeComponent();
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion 初始化及销毁


		#region		代码管理器生成的代码

		private void InitializeComponent()
		{
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.backup_all = new System.Windows.Forms.TabPage();
			this.label5 = new System.Windows.Forms.Label();
			this.All_Day = new System.Windows.Forms.Panel();
			this.All_PerDay_Time = new System.Windows.Forms.DateTimePicker();
			this.label10 = new System.Windows.Forms.Label();
			this.All_Month = new System.Windows.Forms.Panel();
			this.All_PerMonth_Time = new System.Windows.Forms.DateTimePicker();
			this.label3 = new System.Windows.Forms.Label();
			this.All_PerMonth_Day = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.All_Week = new System.Windows.Forms.Panel();
			this.All_PerWeek_7 = new System.Windows.Forms.CheckBox();
			this.All_PerWeek_6 = new System.Windows.Forms.CheckBox();
			this.All_PerWeek_5 = new System.Windows.Forms.CheckBox();
			this.All_PerWeek_4 = new System.Windows.Forms.CheckBox();
			this.All_PerWeek_3 = new System.Windows.Forms.CheckBox();
			this.All_PerWeek_2 = new System.Windows.Forms.CheckBox();
			this.All_PerWeek_1 = new System.Windows.Forms.CheckBox();
			this.All_PerWeek_Time = new System.Windows.Forms.DateTimePicker();
			this.label11 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.All_Manu = new System.Windows.Forms.RadioButton();
			this.All_Auto = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.All_PerWeek = new System.Windows.Forms.RadioButton();
			this.All_PerMonth = new System.Windows.Forms.RadioButton();
			this.All_PerDay = new System.Windows.Forms.RadioButton();
			this.backup_Device = new System.Windows.Forms.TabPage();
			this.pn_file = new System.Windows.Forms.Panel();
			this.All_Browse = new System.Windows.Forms.Button();
			this.All_Location = new System.Windows.Forms.TextBox();
			this.label20 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.rdo_Auto = new System.Windows.Forms.RadioButton();
			this.rdo_Fix = new System.Windows.Forms.RadioButton();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.rdo_Resource = new System.Windows.Forms.RadioButton();
			this.rdo_File = new System.Windows.Forms.RadioButton();
			this.label6 = new System.Windows.Forms.Label();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.label23 = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.backup_all.SuspendLayout();
			this.All_Day.SuspendLayout();
			this.All_Month.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.All_PerMonth_Day)).BeginInit();
			this.All_Week.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.backup_Device.SuspendLayout();
			this.pn_file.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(418, 196);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(48, 28);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "取消";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonOK.Location = new System.Drawing.Point(360, 195);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(48, 29);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "确认";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.tabControl.Controls.Add(this.backup_all);
			this.tabControl.Controls.Add(this.backup_Device);
			this.tabControl.Location = new System.Drawing.Point(-1, 6);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(483, 178);
			this.tabControl.TabIndex = 3;
			// 
			// backup_all
			// 
			this.backup_all.Controls.Add(this.label5);
			this.backup_all.Controls.Add(this.All_Day);
			this.backup_all.Controls.Add(this.All_Month);
			this.backup_all.Controls.Add(this.All_Week);
			this.backup_all.Controls.Add(this.groupBox1);
			this.backup_all.Controls.Add(this.label1);
			this.backup_all.Controls.Add(this.All_PerWeek);
			this.backup_all.Controls.Add(this.All_PerMonth);
			this.backup_all.Controls.Add(this.All_PerDay);
			this.backup_all.Location = new System.Drawing.Point(4, 21);
			this.backup_all.Name = "backup_all";
			this.backup_all.Size = new System.Drawing.Size(475, 153);
			this.backup_all.TabIndex = 0;
			this.backup_all.Text = "完全备份";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 8);
			this.label5.Name = "label5";
			this.label5.TabIndex = 24;
			this.label5.Text = "备份方式：";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// All_Day
			// 
			this.All_Day.Controls.Add(this.All_PerDay_Time);
			this.All_Day.Controls.Add(this.label10);
			this.All_Day.Location = new System.Drawing.Point(8, 64);
			this.All_Day.Name = "All_Day";
			this.All_Day.Size = new System.Drawing.Size(336, 80);
			this.All_Day.TabIndex = 6;
			this.All_Day.Visible = false;
			// 
			// All_PerDay_Time
			// 
			this.All_PerDay_Time.CustomFormat = "";
			this.All_PerDay_Time.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.All_PerDay_Time.Location = new System.Drawing.Point(152, 8);
			this.All_PerDay_Time.Name = "All_PerDay_Time";
			this.All_PerDay_Time.ShowUpDown = true;
			this.All_PerDay_Time.Size = new System.Drawing.Size(80, 21);
			this.All_PerDay_Time.TabIndex = 7;
			this.All_PerDay_Time.ValueChanged += new System.EventHandler(this.All_PerDay_Time_ValueChanged);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 8);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(144, 23);
			this.label10.TabIndex = 6;
			this.label10.Text = "在每天的什么时间备份：";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// All_Month
			// 
			this.All_Month.Controls.Add(this.All_PerMonth_Time);
			this.All_Month.Controls.Add(this.label3);
			this.All_Month.Controls.Add(this.All_PerMonth_Day);
			this.All_Month.Controls.Add(this.label2);
			this.All_Month.Location = new System.Drawing.Point(8, 64);
			this.All_Month.Name = "All_Month";
			this.All_Month.Size = new System.Drawing.Size(335, 80);
			this.All_Month.TabIndex = 4;
			this.All_Month.Visible = false;
			// 
			// All_PerMonth_Time
			// 
			this.All_PerMonth_Time.CustomFormat = "";
			this.All_PerMonth_Time.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.All_PerMonth_Time.Location = new System.Drawing.Point(136, 40);
			this.All_PerMonth_Time.Name = "All_PerMonth_Time";
			this.All_PerMonth_Time.ShowUpDown = true;
			this.All_PerMonth_Time.Size = new System.Drawing.Size(80, 21);
			this.All_PerMonth_Time.TabIndex = 5;
			this.All_PerMonth_Time.ValueChanged += new System.EventHandler(this.All_PerMonth_Time_ValueChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(128, 23);
			this.label3.TabIndex = 2;
			this.label3.Text = "在该天什么时间备份：";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// All_PerMonth_Day
			// 
			this.All_PerMonth_Day.Location = new System.Drawing.Point(136, 8);
			this.All_PerMonth_Day.Maximum = new decimal(new int[] {
																	  31,
																	  0,
																	  0,
																	  0});
			this.All_PerMonth_Day.Minimum = new decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			this.All_PerMonth_Day.Name = "All_PerMonth_Day";
			this.All_PerMonth_Day.Size = new System.Drawing.Size(40, 21);
			this.All_PerMonth_Day.TabIndex = 1;
			this.All_PerMonth_Day.Value = new decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.All_PerMonth_Day.ValueChanged += new System.EventHandler(this.All_PerMonth_Day_ValueChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "在每月的那一天备份：";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// All_Week
			// 
			this.All_Week.Controls.Add(this.All_PerWeek_7);
			this.All_Week.Controls.Add(this.All_PerWeek_6);
			this.All_Week.Controls.Add(this.All_PerWeek_5);
			this.All_Week.Controls.Add(this.All_PerWeek_4);
			this.All_Week.Controls.Add(this.All_PerWeek_3);
			this.All_Week.Controls.Add(this.All_PerWeek_2);
			this.All_Week.Controls.Add(this.All_PerWeek_1);
			this.All_Week.Controls.Add(this.All_PerWeek_Time);
			this.All_Week.Controls.Add(this.label11);
			this.All_Week.Location = new System.Drawing.Point(8, 64);
			this.All_Week.Name = "All_Week";
			this.All_Week.Size = new System.Drawing.Size(336, 80);
			this.All_Week.TabIndex = 5;
			this.All_Week.Visible = false;
			// 
			// All_PerWeek_7
			// 
			this.All_PerWeek_7.Checked = true;
			this.All_PerWeek_7.CheckState = System.Windows.Forms.CheckState.Checked;
			this.All_PerWeek_7.Location = new System.Drawing.Point(72, 32);
			this.All_PerWeek_7.Name = "All_PerWeek_7";
			this.All_PerWeek_7.Size = new System.Drawing.Size(64, 24);
			this.All_PerWeek_7.TabIndex = 14;
			this.All_PerWeek_7.Text = "星期日";
			this.All_PerWeek_7.CheckedChanged += new System.EventHandler(this.All_PerWeek_7_CheckedChanged);
			// 
			// All_PerWeek_6
			// 
			this.All_PerWeek_6.Location = new System.Drawing.Point(8, 32);
			this.All_PerWeek_6.Name = "All_PerWeek_6";
			this.All_PerWeek_6.Size = new System.Drawing.Size(64, 24);
			this.All_PerWeek_6.TabIndex = 13;
			this.All_PerWeek_6.Text = "星期六";
			this.All_PerWeek_6.CheckedChanged += new System.EventHandler(this.All_PerWeek_6_CheckedChanged);
			// 
			// All_PerWeek_5
			// 
			this.All_PerWeek_5.Location = new System.Drawing.Point(264, 8);
			this.All_PerWeek_5.Name = "All_PerWeek_5";
			this.All_PerWeek_5.Size = new System.Drawing.Size(64, 24);
			this.All_PerWeek_5.TabIndex = 12;
			this.All_PerWeek_5.Text = "星期五";
			this.All_PerWeek_5.CheckedChanged += new System.EventHandler(this.All_PerWeek_5_CheckedChanged);
			// 
			// All_PerWeek_4
			// 
			this.All_PerWeek_4.Location = new System.Drawing.Point(200, 8);
			this.All_PerWeek_4.Name = "All_PerWeek_4";
			this.All_PerWeek_4.Size = new System.Drawing.Size(64, 24);
			this.All_PerWeek_4.TabIndex = 11;
			this.All_PerWeek_4.Text = "星期四";
			this.All_PerWeek_4.CheckedChanged += new System.EventHandler(this.All_PerWeek_4_CheckedChanged);
			// 
			// All_PerWeek_3
			// 
			this.All_PerWeek_3.Location = new System.Drawing.Point(136, 8);
			this.All_PerWeek_3.Name = "All_PerWeek_3";
			this.All_PerWeek_3.Size = new System.Drawing.Size(64, 24);
			this.All_PerWeek_3.TabIndex = 10;
			this.All_PerWeek_3.Text = "星期三";
			this.All_PerWeek_3.CheckedChanged += new System.EventHandler(this.All_PerWeek_3_CheckedChanged);
			// 
			// All_PerWeek_2
			// 
			this.All_PerWeek_2.Location = new System.Drawing.Point(72, 8);
			this.All_PerWeek_2.Name = "All_PerWeek_2";
			this.All_PerWeek_2.Size = new System.Drawing.Size(64, 24);
			this.All_PerWeek_2.TabIndex = 9;
			this.All_PerWeek_2.Text = "星期二";
			this.All_PerWeek_2.CheckedChanged += new System.EventHandler(this.All_PerWeek_2_CheckedChanged);
			// 
			// All_PerWeek_1
			// 
			this.All_PerWeek_1.Location = new System.Drawing.Point(8, 8);
			this.All_PerWeek_1.Name = "All_PerWeek_1";
			this.All_PerWeek_1.Size = new System.Drawing.Size(64, 24);
			this.All_PerWeek_1.TabIndex = 8;
			this.All_PerWeek_1.Text = "星期一";
			this.All_PerWeek_1.CheckedChanged += new System.EventHandler(this.All_PerWeek_1_CheckedChanged);
			// 
			// All_PerWeek_Time
			// 
			this.All_PerWeek_Time.CustomFormat = "";
			this.All_PerWeek_Time.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.All_PerWeek_Time.Location = new System.Drawing.Point(136, 56);
			this.All_PerWeek_Time.Name = "All_PerWeek_Time";
			this.All_PerWeek_Time.ShowUpDown = true;
			this.All_PerWeek_Time.Size = new System.Drawing.Size(80, 21);
			this.All_PerWeek_Time.TabIndex = 7;
			this.All_PerWeek_Time.ValueChanged += new System.EventHandler(this.All_PerWeek_Time_ValueChanged);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 56);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(128, 23);
			this.label11.TabIndex = 6;
			this.label11.Text = "在该天什么时间备份：";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.All_Manu);
			this.groupBox1.Controls.Add(this.All_Auto);
			this.groupBox1.Location = new System.Drawing.Point(120, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(208, 40);
			this.groupBox1.TabIndex = 23;
			this.groupBox1.TabStop = false;
			// 
			// All_Manu
			// 
			this.All_Manu.Location = new System.Drawing.Point(104, 8);
			this.All_Manu.Name = "All_Manu";
			this.All_Manu.Size = new System.Drawing.Size(64, 24);
			this.All_Manu.TabIndex = 1;
			this.All_Manu.Text = "手动";
			this.All_Manu.CheckedChanged += new System.EventHandler(this.All_Manu_CheckedChanged);
			// 
			// All_Auto
			// 
			this.All_Auto.Location = new System.Drawing.Point(16, 8);
			this.All_Auto.Name = "All_Auto";
			this.All_Auto.TabIndex = 0;
			this.All_Auto.Text = "自动";
			this.All_Auto.TextChanged += new System.EventHandler(this.All_Auto_TextChanged);
			this.All_Auto.CheckedChanged += new System.EventHandler(this.All_Auto_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 40);
			this.label1.Name = "label1";
			this.label1.TabIndex = 3;
			this.label1.Text = "备份时间间隔：";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// All_PerWeek
			// 
			this.All_PerWeek.Enabled = false;
			this.All_PerWeek.Location = new System.Drawing.Point(176, 40);
			this.All_PerWeek.Name = "All_PerWeek";
			this.All_PerWeek.Size = new System.Drawing.Size(48, 24);
			this.All_PerWeek.TabIndex = 2;
			this.All_PerWeek.Text = "每周";
			this.All_PerWeek.CheckedChanged += new System.EventHandler(this.All_PerWeek_CheckedChanged);
			// 
			// All_PerMonth
			// 
			this.All_PerMonth.Enabled = false;
			this.All_PerMonth.Location = new System.Drawing.Point(232, 40);
			this.All_PerMonth.Name = "All_PerMonth";
			this.All_PerMonth.Size = new System.Drawing.Size(48, 24);
			this.All_PerMonth.TabIndex = 1;
			this.All_PerMonth.Text = "每月";
			this.All_PerMonth.CheckedChanged += new System.EventHandler(this.All_PerMonth_CheckedChanged);
			// 
			// All_PerDay
			// 
			this.All_PerDay.Enabled = false;
			this.All_PerDay.Location = new System.Drawing.Point(120, 40);
			this.All_PerDay.Name = "All_PerDay";
			this.All_PerDay.Size = new System.Drawing.Size(48, 24);
			this.All_PerDay.TabIndex = 0;
			this.All_PerDay.Text = "每天";
			this.All_PerDay.CheckedChanged += new System.EventHandler(this.All_PerDay_CheckedChanged);
			// 
			// backup_Device
			// 
			this.backup_Device.Controls.Add(this.pn_file);
			this.backup_Device.Controls.Add(this.groupBox3);
			this.backup_Device.Controls.Add(this.label6);
			this.backup_Device.Location = new System.Drawing.Point(4, 21);
			this.backup_Device.Name = "backup_Device";
			this.backup_Device.Size = new System.Drawing.Size(475, 153);
			this.backup_Device.TabIndex = 3;
			this.backup_Device.Text = "备份位置";
			this.backup_Device.Visible = false;
			// 
			// pn_file
			// 
			this.pn_file.Controls.Add(this.All_Browse);
			this.pn_file.Controls.Add(this.All_Location);
			this.pn_file.Controls.Add(this.label20);
			this.pn_file.Controls.Add(this.groupBox2);
			this.pn_file.Controls.Add(this.label4);
			this.pn_file.Location = new System.Drawing.Point(32, 38);
			this.pn_file.Name = "pn_file";
			this.pn_file.Size = new System.Drawing.Size(440, 104);
			this.pn_file.TabIndex = 27;
			// 
			// All_Browse
			// 
			this.All_Browse.Location = new System.Drawing.Point(392, 45);
			this.All_Browse.Name = "All_Browse";
			this.All_Browse.Size = new System.Drawing.Size(40, 23);
			this.All_Browse.TabIndex = 15;
			this.All_Browse.Text = "浏览";
			this.All_Browse.Click += new System.EventHandler(this.All_Browse_Click);
			// 
			// All_Location
			// 
			this.All_Location.Location = new System.Drawing.Point(80, 45);
			this.All_Location.Name = "All_Location";
			this.All_Location.ReadOnly = true;
			this.All_Location.Size = new System.Drawing.Size(303, 21);
			this.All_Location.TabIndex = 12;
			this.All_Location.Text = "";
			this.All_Location.TextChanged += new System.EventHandler(this.All_Location_TextChanged);
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(-24, 45);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(104, 23);
			this.label20.TabIndex = 9;
			this.label20.Text = "备份的位置：";
			this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.rdo_Auto);
			this.groupBox2.Controls.Add(this.rdo_Fix);
			this.groupBox2.Location = new System.Drawing.Point(80, 0);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(224, 40);
			this.groupBox2.TabIndex = 24;
			this.groupBox2.TabStop = false;
			// 
			// rdo_Auto
			// 
			this.rdo_Auto.Location = new System.Drawing.Point(104, 8);
			this.rdo_Auto.Name = "rdo_Auto";
			this.rdo_Auto.Size = new System.Drawing.Size(88, 24);
			this.rdo_Auto.TabIndex = 1;
			this.rdo_Auto.Text = "新文件名";
			// 
			// rdo_Fix
			// 
			this.rdo_Fix.Checked = true;
			this.rdo_Fix.Location = new System.Drawing.Point(16, 8);
			this.rdo_Fix.Name = "rdo_Fix";
			this.rdo_Fix.TabIndex = 0;
			this.rdo_Fix.TabStop = true;
			this.rdo_Fix.Text = "原文件名";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(-24, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(104, 23);
			this.label4.TabIndex = 16;
			this.label4.Text = "备份的文件：";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.rdo_Resource);
			this.groupBox3.Controls.Add(this.rdo_File);
			this.groupBox3.Location = new System.Drawing.Point(112, -2);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(224, 40);
			this.groupBox3.TabIndex = 26;
			this.groupBox3.TabStop = false;
			// 
			// rdo_Resource
			// 
			this.rdo_Resource.Location = new System.Drawing.Point(104, 8);
			this.rdo_Resource.Name = "rdo_Resource";
			this.rdo_Resource.Size = new System.Drawing.Size(112, 24);
			this.rdo_Resource.TabIndex = 1;
			this.rdo_Resource.Text = "嵌入的资源";
			this.rdo_Resource.CheckedChanged += new System.EventHandler(this.rdo_Resource_CheckedChanged);
			// 
			// rdo_File
			// 
			this.rdo_File.Checked = true;
			this.rdo_File.Location = new System.Drawing.Point(16, 8);
			this.rdo_File.Name = "rdo_File";
			this.rdo_File.TabIndex = 0;
			this.rdo_File.TabStop = true;
			this.rdo_File.Text = "文件";
			this.rdo_File.CheckedChanged += new System.EventHandler(this.rdo_File_CheckedChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 6);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(104, 23);
			this.label6.TabIndex = 25;
			this.label6.Text = "备份的格式：";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 228);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(481, 22);
			this.statusBar.TabIndex = 6;
			// 
			// label23
			// 
			this.label23.Location = new System.Drawing.Point(7, 195);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(345, 29);
			this.label23.TabIndex = 7;
			this.label23.Text = "数据库:";
			// 
			// AccessBackup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(481, 250);
			this.ControlBox = false;
			this.Controls.Add(this.label23);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AccessBackup";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "数据库备份设置";
			this.Load += new System.EventHandler(this.Backup_Load);
			this.tabControl.ResumeLayout(false);
			this.backup_all.ResumeLayout(false);
			this.All_Day.ResumeLayout(false);
			this.All_Month.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.All_PerMonth_Day)).EndInit();
			this.All_Week.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.backup_Device.ResumeLayout(false);
			this.pn_file.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion 代码管理器生成的代码

		#region		备份方法

		/// <summary> 
		/// 初始化
		/// </summary>
		private void Init()
		{
			// Checking All_Auto raises All_Auto_CheckedChanged, which enables the period radio
			// buttons and panels that the designer leaves disabled. The default location needs no
			// browse, and it also raises All_Location_TextChanged.
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			//备份部分初始化
			All_Auto.Enabled = true;
			All_Auto.Checked = true;
			All_Manu.Enabled = true;
			All_Location.Text = "c:\\";
			this.Cursor = System.Windows.Forms.Cursors.Default;
		}
		/// <summary>
		/// 从文件名读出本机名
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private string ShowLocation(string str)
		{
			// Returns the text between the first two single quotes, so "x 'abc' y" gives "abc".
			// With no quote, IndexOf gives -1, Remove(0,0) keeps the string, and Substring(0,-1)
			// throws.
			int i=str.IndexOf("'");
			str=str.Remove(0,i+1);
			i=str.IndexOf("'");
			str=str.Substring(0,i);
			return str;
		}

		
		/// <summary>
		/// 完全备份选中复选框
		/// </summary>
		private void All_Enable_CheckedChanged(object sender, System.EventArgs e)
		{
			All_HasChanged = true;
			// Unchecking clears both mode radio buttons, so All_SetUp then refuses to continue
			// until a mode is chosen again.
			bool bol = ((CheckBox)sender).Checked;
			All_Auto.Enabled = bol;
			All_Manu.Enabled = bol;
			All_Browse.Enabled = bol;
			if(!bol)
			{
				All_Auto.Checked = false;
				All_Manu.Checked = false;
			}
		}

		/// <summary>
		/// 每天备份选中单选按钮
		/// </summary>
		private void All_PerDay_CheckedChanged(object sender, System.EventArgs e)
		{
			All_HasChanged = true;
			// All_Day, All_Week and All_Month share one position on the tab, so only the panel
			// whose radio button is checked is shown. The radio button being unchecked raises this
			// handler with false, which hides its own panel.
			All_Day.Visible = ((RadioButton)sender).Checked;
		}
		/// <summary>
		/// 每周备份选中单选按钮
		/// </summary>
		private void All_PerWeek_CheckedChanged(object sender, System.EventArgs e)
		{
			All_HasChanged = true;
			All_Week.Visible = ((RadioButton)sender).Checked;
		}
		/// <summary>
		/// 每月备份选中单选按钮
		/// </summary>
		private void All_PerMonth_CheckedChanged(object sender, System.EventArgs e)
		{
			All_HasChanged = true;
			All_Month.Visible = ((RadioButton)sender).Checked;
		}
		/// <summary>
		/// 完全备份在每月备份中选择“本月的最后一天“
		/// </summary>
		private void All_PerMonth_LastDay_CheckedChanged(object sender, System.EventArgs e)
		{
			// A last-day choice makes the day-of-month field irrelevant, so the field is disabled
			// while the box is checked.
			All_PerMonth_Day.Enabled = !((CheckBox)sender).Checked;
		}
		/// <summary>
		/// 完全备份在自动备份中有效
		/// </summary>
		private void All_Auto_CheckedChanged(object sender, System.EventArgs e)
		{
			All_HasChanged = true;
			// All_Auto and All_Manu share groupBox1, so choosing manual unchecks All_Auto. That
			// raises this handler with false and disables every period control.
			bool bol = ((RadioButton)sender).Checked;
			All_PerDay.Enabled = bol;
			All_PerWeek.Enabled = bol;
			All_PerMonth.Enabled = bol;
			All_Day.Enabled = bol;
			All_Week.Enabled = bol;
			All_Month.Enabled = bol;

		}
		/// <summary>
		/// 完全备份在浏览选择路径
		/// </summary>
		private void All_Browse_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Whatever path the folder dialog reports replaces the location text. Any
				// exception is shown as a warning and the old text is kept.
				FolderDialog fd=new FolderDialog();
				fd.DisplayDialog();
				this.All_Location.Text=fd.Path.ToString();
			}
			catch(Exception err)
			{
				MessageBox.Show(err.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}
		/// <summary>
		/// 备份取消
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a modal form closes it and returns Cancel to the caller.
			this.DialogResult = DialogResult.Cancel;
		}
		/// <summary>
		/// 备份位置设置
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The wait cursor is reset on both the success path and the exception path,
				// because All_SetUp can throw out of All_Backup.
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				All_bol = false;
				bool b=All_SetUp();
				this.Cursor = System.Windows.Forms.Cursors.Default;
				if(b)
				{
					MessageBox.Show("备份数据库成功！","系统提示",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
					// DialogResult OK closes the dialog only after a successful setup; after a
					// validation message the dialog stays open for the user to correct it.
					this.DialogResult = DialogResult.OK;	
				}				
			}
			catch(Exception err)
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
				// The error is shown, and DialogResult stays unset, so the dialog remains open.
				MessageBox.Show(err.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}
		/// <summary>
		/// 在Access方式下的备份路径
		/// </summary>
		private void File_OK(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Copies the chosen file name into the location box and disposes the dialog
				// afterwards.
				this.All_Location.Text=this.saveFileDialog.FileName;
				this.saveFileDialog.Dispose();
			}
			catch(Exception err)
			{
				MessageBox.Show(err.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}
		/// <summary>
		/// 完全备份设置
		/// </summary>
		/// <returns></returns>
		private bool All_SetUp()
		{
			
			// The two radio buttons share a group, so after Init sets All_Auto, one of them is
			// normally checked.
			if((!All_Auto.Checked)&&(!All_Manu.Checked))
			{
				MessageBox.Show("在完全备份时请先确定备份方式是手工备份还是自动备份","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
                return false;
			}
			// Automatic mode needs one of the three period radio buttons. Because they are radio
			// buttons on one tab page, at most one can be checked.
			if(All_Auto.Checked)
			{
				if(All_PerDay.Checked==false&&All_PerMonth.Checked==false&&All_PerWeek.Checked==false)
				{
					MessageBox.Show("在自动完全备份状态下请先选择备份时间间隔","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return false;
				}
			}
			All_bol=true;
			// A location is required only for the file format. Resource backups are stored inside
			// the XML and need no path.
			if(this.rdo_File.Checked&&this.All_Location.Text=="")
			{
				MessageBox.Show("在完全备份时请先确定路径","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
			// Reaching this point means one mode is checked, so the trailing message only runs if
			// both radio buttons were cleared in between.
			if(All_Manu.Checked||All_Auto.Checked)
				return All_Backup();
			MessageBox.Show("在完全备份时请先确定备份方式是手工备份还是自动备份","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			return false;
		}
		/// <summary>
		/// 手工备份的设置
		/// </summary>
		/// <returns></returns>
		private bool All_SetUp_Manu()
		{
			// The progress text is written and then cleared straight away, and the method reports
			// success in every case.
			statusBar.Text="正在完全备份数据库"+this.databaseName;
			statusBar.Text="";
			return true;
		}
		/// <summary>
		/// 自动备份的设置
		/// </summary>
		/// <returns></returns>
		private bool All_Backup()
		{
			// Size recorded on the BackupFile element. For the file format it is the source file's
			// byte length, and for the resource format it is the length of the Base64 text.
			long length=0;
			DateTime time;
			#region 设定scheduel task
			Scheduler scheduler=null;
			string xmlPath="";
			if(xmlPath=="")
				scheduler=new Scheduler();
			else
				scheduler=new Scheduler(xmlPath);
			Task task=null;
			string taskType="";
			try
			{
				// The Task element is added to TaskList before its contents are filled. Later
				// edits still reach the saved output because they change the same nodes. Nothing
				// is written to disk until doc.Save near the end, so a throw or an early return
				// leaves the plan file as it was.
				XmlDocument doc=objRestoreAccess.loadPlanDocument();
				XmlNode xmlTaskList=doc.SelectSingleNode("ScheduledTasks/Scheduler/TaskList");
				XmlElement xmlTask=doc.CreateElement("Task");
				XmlAttribute xmlName=doc.CreateAttribute("Name");
				xmlName.Value="";
				xmlTask.Attributes.Append(xmlName);
				XmlAttribute xmlDelFlag=doc.CreateAttribute("DelFlag");
				xmlDelFlag.Value="false";
				xmlTask.Attributes.Append(xmlDelFlag);
				XmlAttribute xmlKind=doc.CreateAttribute("Kind");
				xmlKind.Value="Auto";
				xmlTask.Attributes.Append(xmlKind);
				XmlAttribute xmlType=doc.CreateAttribute("Type");
				xmlType.Value=taskType;
				xmlTask.Attributes.Append(xmlType);
				xmlTaskList.AppendChild(xmlTask);
				

				XmlElement xmlBeginYear=doc.CreateElement("BeginYear");
				xmlBeginYear.InnerText="";
				xmlTask.AppendChild(xmlBeginYear);
				
				XmlElement xmlBeginMonth=doc.CreateElement("BeginMonth");
				xmlBeginMonth.InnerText="";
				xmlTask.AppendChild(xmlBeginMonth);
				
				XmlElement xmlBeginDay=doc.CreateElement("BeginDay");
				xmlBeginDay.InnerText="";
				xmlTask.AppendChild(xmlBeginDay);
				
				XmlElement xmlBeginHour=doc.CreateElement("BeginHour");
				xmlBeginHour.InnerText="";
				xmlTask.AppendChild(xmlBeginHour);
				
				XmlElement xmlBeginMinute=doc.CreateElement("BeginMinute");
				xmlBeginMinute.InnerText="";
				xmlTask.AppendChild(xmlBeginMinute);

				XmlElement xmlDaysOfTheWeek=doc.CreateElement("DaysOfTheWeek");
				xmlDaysOfTheWeek.InnerText="";
				xmlTask.AppendChild(xmlDaysOfTheWeek);

				XmlElement xmlSourcePath=doc.CreateElement("SourcePath");
				// The database path that Backup_Load read from the platform. In manual mode the
				// file is opened from this element's text.
				xmlSourcePath.InnerText=this.databaseName;
				xmlTask.AppendChild(xmlSourcePath);
				
				XmlElement xmlTargetType=doc.CreateElement("TargetType");
				// TargetType, TargetFile and TargetPath are filled only for the file format. For
				// the resource format TargetFile and TargetPath stay empty.
				xmlTargetType.InnerText=rdo_File.Checked?"File":"Resource";
				xmlTask.AppendChild(xmlTargetType);

                
				XmlElement xmlTargetFile=doc.CreateElement("TargetFile");
				if(rdo_File.Checked)
					xmlTargetFile.InnerText=rdo_Fix.Checked?"Fix":"Auto";
				else
					xmlTargetFile.InnerText="";
				xmlTask.AppendChild(xmlTargetFile);

                
				XmlElement xmlTargetPath=doc.CreateElement("TargetPath");
				if(rdo_File.Checked)
					xmlTargetPath.InnerText=this.All_Location.Text;
				else
					xmlTargetPath.InnerText="";
				xmlTask.AppendChild(xmlTargetPath);
				// Starts empty. Only the manual branch adds a BackupFile child to it.
				XmlElement xmlBackupFiles=doc.CreateElement("BackupFiles");
				xmlTask.AppendChild(xmlBackupFiles);

				#region AddTask
				if(All_Auto.Checked)
				{
					if(All_PerDay.Checked==true)
					{
						#region 每天开始备份
						// GetTaskName takes the scheduler and a period key to produce the task
						// name. The name is stored later in the Name attribute and passed to the
						// program as its parameter.
						task=scheduler.Tasks.NewTask(objRestoreAccess.GetTaskName(scheduler,"RunDaily"));
						time=All_PerDay_Time.Value;
						task.Triggers.Add(new DailyTrigger((short)time.Hour,(short)time.Minute,1));
						xmlBeginHour.InnerText=time.Hour.ToString();
						xmlBeginMinute.InnerText=time.Minute.ToString();
						task.Comment="iQS数据库每天备份计划";
						taskType="RunDaily";
						#endregion
					}
					if(All_PerWeek.Checked==true)
					{
						#region 每周开始备份
						// The mask only checks that at least one weekday is ticked. The triggers
						// are added one per day below.
						int dayMask=0;
						if(All_PerWeek_1.Checked)
							dayMask|=(int)DaysOfTheWeek.Monday;
						if(All_PerWeek_2.Checked)
							dayMask|=(int)DaysOfTheWeek.Tuesday;
						if(All_PerWeek_3.Checked)
							dayMask|=(int)DaysOfTheWeek.Wednesday;
						if(All_PerWeek_4.Checked)
							dayMask|=(int)DaysOfTheWeek.Thursday;
						if(All_PerWeek_5.Checked)
							dayMask|=(int)DaysOfTheWeek.Friday;
						if(All_PerWeek_6.Checked)
							dayMask|=(int)DaysOfTheWeek.Saturday;
						if(All_PerWeek_7.Checked)
							dayMask|=(int)DaysOfTheWeek.Sunday;
						// Returning false here skips doc.Save, so the partly built Task element is
						// never saved.
						if(dayMask==0)
						{
							MessageBox.Show("请确定在星期几进行备份","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
							return false;
						}
						else
						{
							task=scheduler.Tasks.NewTask(objRestoreAccess.GetTaskName(scheduler,"RunWeekly"));
							time=All_PerWeek_Time.Value;
							xmlBeginHour.InnerText=time.Hour.ToString();
							xmlBeginMinute.InnerText=time.Minute.ToString();
							// Each checked day adds its number and a comma to DaysOfTheWeek, plus
							// one weekly trigger at the same time. Monday and Sunday at 02:30 give
							// "1,7,", BeginHour "2", BeginMinute "30" and two triggers.
							if(this.All_PerWeek_1.Checked)
							{
								xmlDaysOfTheWeek.InnerText+="1,";
								task.Triggers.Add(new WeeklyTrigger((short)time.Hour,(short)time.Minute,DaysOfTheWeek.Monday));
							}
							if(this.All_PerWeek_2.Checked)
							{
								xmlDaysOfTheWeek.InnerText+="2,";
								task.Triggers.Add(new WeeklyTrigger((short)time.Hour,(short)time.Minute,DaysOfTheWeek.Tuesday));
							}
							if(this.All_PerWeek_3.Checked)
							{
								xmlDaysOfTheWeek.InnerText+="3,";
								task.Triggers.Add(new WeeklyTrigger((short)time.Hour,(short)time.Minute,DaysOfTheWeek.Wednesday));
							}
							if(this.All_PerWeek_4.Checked)
							{
								xmlDaysOfTheWeek.InnerText+="4,";
								task.Triggers.Add(new WeeklyTrigger((short)time.Hour,(short)time.Minute,DaysOfTheWeek.Thursday));
							}
							if(this.All_PerWeek_5.Checked)
							{
								xmlDaysOfTheWeek.InnerText+="5,";
								task.Triggers.Add(new WeeklyTrigger((short)time.Hour,(short)time.Minute,DaysOfTheWeek.Friday));
							}
							if(this.All_PerWeek_6.Checked)
							{
								xmlDaysOfTheWeek.InnerText+="6,";
								task.Triggers.Add(new WeeklyTrigger((short)time.Hour,(short)time.Minute,DaysOfTheWeek.Saturday));
							}
							if(this.All_PerWeek_7.Checked)
							{
								xmlDaysOfTheWeek.InnerText+="7,";
								task.Triggers.Add(new WeeklyTrigger((short)time.Hour,(short)time.Minute,DaysOfTheWeek.Sunday));
							}
							task.Comment="iQS数据库周备份计划";
							taskType="RunWeekly";
						}
						#endregion
					}
					if(All_PerMonth.Checked==true)
					{
						#region 每月开始备份
						task=scheduler.Tasks.NewTask(objRestoreAccess.GetTaskName(scheduler,"RunMonthly"));
						time=All_PerMonth_Time.Value;
						xmlBeginHour.InnerText=time.Hour.ToString();
						xmlBeginMinute.InnerText=time.Minute.ToString();
						// All_PerMonth_Day is limited to 1–31, so the monthly trigger gets one day
						// number in that range, and the same value goes into BeginDay.
						int[] daysOfMonth=new int[]{Convert.ToInt32(All_PerMonth_Day.Value)};
						task.Triggers.Add(new MonthlyTrigger((short)time.Hour,(short)time.Minute,daysOfMonth));
						task.Comment="iQS数据库月备份计划";
						taskType="RunMonthly";
						xmlBeginDay.InnerText=this.All_PerMonth_Day.Value.ToString();
						#endregion
					}

					
					// These settings apply to whichever period branch created the task. The
					// earlier validation guarantees one of them ran, so task is not null here.
					task.ApplicationName="DBBackupPlan.exe";
					task.WorkingDirectory=AppConfigurationSettings.BaseDirectory;
					OSVersionInfo os = new OSVersionInfo();
					// GetVersionEx reads the size field to know which structure it was given, so
					// the size must be set before the call.
					os.OSVersionInfoSize = Marshal.SizeOf(os);
					GetSysApi.GetVersionEx(os);
					// Account information is set for every product type other than 1, and for type
					// 1 only when the major version is not 4.
					if(os.wProductType == 1)
					{
						if(os.majorVersion != 4)
						{
							task.SetAccountInformation("", null);
						}
					}
					else
					{
						task.SetAccountInformation("", null);
					}
					// The task waits 10 idle minutes, with a 20-minute deadline, and may run for
					// at most 2 hours 30 minutes.
					task.IdleWaitMinutes=10;
					task.MaxRunTime=new TimeSpan(2,30,0);
					task.Priority=ProcessPriorityClass.Normal;
					// The scheduled program receives its own task name as its argument, and that
					// name is also written into the Task element's Name attribute below.
					task.Parameters=task.Name;
					task.Flags=TaskFlags.Interactive;
					task.IdleWaitDeadlineMinutes=20;
					task.Creator="iQS";

					// The name is copied to the XML only after Save succeeds. A duplicate plan
					// surfaces as an ArgumentException, which the catch below turns into a
					// message.
					task.Save();
					xmlName.Value=task.Name;
				}
				else
				{
					// In manual mode the backup runs immediately, so the source file must already
					// exist. Otherwise an exception reaches buttonOK_Click, which shows it.
					FileInfo file=new FileInfo(xmlSourcePath.InnerText);
					if(!file.Exists)
						throw(new Exception("指定的ACCESS数据库文件不存在！"));
					// Manual entries get the fixed name "iQSDBBByManu" instead of a
					// scheduler-generated one.
					xmlKind.Value="Manu";
					xmlName.Value="iQSDBBByManu";

					string mdbString="";
					if(xmlTargetType.InnerText.Trim().ToLower()=="file")
					{
						// This takes the last character of the trimmed length from the untrimmed
						// text. With leading spaces it reads an earlier character rather than the final
						// path character, so a separator is appended anyway.
						string lastChar=xmlTargetPath.InnerText.Substring(xmlTargetPath.InnerText.Trim().Length-1,1);
						string path=xmlTargetPath.InnerText.Trim();
						string fileName=file.Name;
						if(lastChar!="\\"&&lastChar!="/")
							path=xmlTargetPath.InnerText.Trim()+@"\";
						// In Auto naming the counter starts at 1 and goes up until the name is
						// free. If "Manu_<date>_1_data.mdb" exists, the copy becomes
						// "Manu_<date>_2_data.mdb". With Fix naming the original file name is kept
						// and overwritten.
						if(xmlTargetFile.InnerText.Trim().ToLower()=="auto")
						{
							int i=1;
							string prefix="Manu_"+DateTime.Now.ToString("yyyy-MM-dd")+"_";
							while(System.IO.File.Exists(path+prefix+i.ToString()+"_"+fileName))
							{
								i++;
							}
							fileName=prefix+i.ToString()+"_"+fileName;
						}
						// The copy overwrites an existing target, and its full path is what the
						// BackupFile element records.
						file.CopyTo(path+fileName,true);
						mdbString=path+fileName;
						length=file.Length;
					}
					else
					{
						// The database is copied to a temporary file in the base directory and
						// then read. GetFile compresses it, the result is Base64-encoded for the
						// XML, and the temporary file is deleted.
						file.CopyTo(AppConfigurationSettings.BaseDirectory+"iQSDBtmp.mdb",true);
						mdbString=Convert.ToBase64String(GetFile(AppConfigurationSettings.BaseDirectory+"iQSDBtmp.mdb"));
						System.IO.File.Delete(AppConfigurationSettings.BaseDirectory+"iQSDBtmp.mdb");
						length=mdbString.Length;
					}
					XmlElement backupFile=null;
					XmlAttribute xmlTime=null;
					// When the target path text is "auto", a new BackupFile with time, Version and
					// Size attributes is always appended.
					if(xmlTargetPath.InnerText.Trim().ToLower()=="auto")
					{
						backupFile=doc.CreateElement("BackupFile");
						backupFile.InnerText=mdbString;
						xmlBackupFiles.AppendChild(backupFile);
						
						xmlTime=doc.CreateAttribute("time");
						xmlTime.Value=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
						backupFile.Attributes.Append(xmlTime);
						xmlTime=doc.CreateAttribute("Version");
						xmlTime.Value=objRestoreAccess.GetVersion();
						backupFile.Attributes.Append(xmlTime);
						xmlKind=doc.CreateAttribute("Size");
						xmlKind.Value=length.ToString();
						backupFile.Attributes.Append(xmlKind);
					}
					else
					{
						// Otherwise the first existing BackupFile is overwritten in place, or a
						// new one is created when there is none.
						XmlNodeList files=xmlBackupFiles.SelectNodes("BackupFile");
						if(files.Count>0)
						{
							backupFile=(XmlElement)files[0];
							backupFile.InnerText=mdbString;							
							xmlTime=backupFile.Attributes["time"];
							xmlTime.Value=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
							xmlTime=backupFile.Attributes["Version"];
							xmlTime.Value=objRestoreAccess.GetVersion();
							xmlKind=backupFile.Attributes["Size"];
							xmlKind.Value=length.ToString();
						}
						else
						{
							backupFile=doc.CreateElement("BackupFile");
							backupFile.InnerText=mdbString;
							xmlBackupFiles.AppendChild(backupFile);
							
							xmlTime=doc.CreateAttribute("time");
							xmlTime.Value=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
							backupFile.Attributes.Append(xmlTime);
							xmlTime=doc.CreateAttribute("Version");
							xmlTime.Value=objRestoreAccess.GetVersion();
							backupFile.Attributes.Append(xmlTime);
							xmlKind=doc.CreateAttribute("Size");
							xmlKind.Value=length.ToString();
							backupFile.Attributes.Append(xmlKind);
						}
					}
				}				
				// taskType is assigned inside the period branches, so the attribute must be set again
				// here. The value given when the attribute was created was still empty.
				xmlType.Value=taskType;

				// Writes the whole plan document, with the new Task element, to the path given by
				// RestoreAccess.
				doc.Save(objRestoreAccess.getXMLPath());

				#endregion
				return true;
			}
			catch(ArgumentException err)
			{
				// Only a scheduled task can already exist; a manual backup reports its own error.
				if(All_Manu.Checked)
					throw err;
				throw new Exception("该备份计划已经存在！");
			}
			catch(Exception err)
			{
				throw err;
			}
			finally
			{
				// The Task object is released on every exit path, including validation returns and
				// exceptions.
				if(task != null)
					task.Dispose();
				if(scheduler != null)
					scheduler = null;
			}
			#endregion
		}
		/// <summary>
		/// 获取字节数组
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		private byte[] GetFile(string file)
		{
			// Reads the whole file into a buffer of its length with one Read call, then closes the
			// stream before compressing.
			FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read); 
			byte[] data=new byte[fs.Length];
			fs.Read(data,0,data.Length);
			fs.Close();
			// The bytes are passed through RestoreAccess.ZipData, so the caller gets compressed
			// data, not the raw file.
			return objRestoreAccess.ZipData(data);
		}
		/// <summary>
		/// 完全备份选中备份位置文本框
		/// </summary>
		private void All_Location_TextChanged(object sender, System.EventArgs e)
		{
			// Editing the location, including the default that Init sets, marks the settings as
			// changed.
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中文本框
		/// </summary>
		private void All_Auto_TextChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中手动备份
		/// </summary>
		private void All_Manu_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每天 时间
		/// </summary>
		private void All_PerDay_Time_ValueChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每月 日期
		/// </summary>
		private void All_PerMonth_Day_ValueChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每月 时间
		/// </summary>
		private void All_PerMonth_Time_ValueChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 1
		/// </summary>
		private void All_PerWeek_1_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 2
		/// </summary>
		private void All_PerWeek_2_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 3
		/// </summary>
		private void All_PerWeek_3_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 4
		/// </summary>
		private void All_PerWeek_4_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 5
		/// </summary>
		private void All_PerWeek_5_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 6
		/// </summary>
		private void All_PerWeek_6_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 7
		/// </summary>
		private void All_PerWeek_7_CheckedChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 完全备份选中时间间隔 每周 时间
		/// </summary>
		private void All_PerWeek_Time_ValueChanged(object sender, System.EventArgs e)
		{
			this.All_HasChanged=true;
		}
		/// <summary>
		/// 窗体载入
		/// </summary>
		private void Backup_Load(object sender, System.EventArgs e)
		{
            
			// The host must put the platform client under "stub" and the instance id under
			// "svrInstanceID" in the AppDomain before the form loads. A missing stub causes a null
			// dereference in the getDBInfo call.
			AppDomain domain = AppDomain.CurrentDomain;
            IPlatformClient cln = (IPlatformClient)domain.GetData("stub");
            string svrInstanceID = (string)domain.GetData("svrInstanceID");
            IDBInfo dbinfo = cln.getDBInfo(svrInstanceID);
            // Only an OLEDB provider fills the connection fields. For any other provider
            // databaseName stays null and the label shows no name.
            if (dbinfo.getDBMSProvider() == dbinfo.DBMSPROVIDER_OLEDB)
            {
                computerName = dbinfo.getDBMSIP();
                databaseName = dbinfo.getDataSource();
                password = dbinfo.getDBPassword();
				remark="iQS数据库备份";
				All_JobName="全部备份数据库"+databaseName;
                Name = databaseName + "备份";
            }
			All_Browse.Enabled = true;
			// Init runs after the database fields are read, so the wait cursor and the defaults
			// are applied once the form has its data.
			Init();
			label23.Text="数据库："+databaseName;
		}
		private void rdo_Resource_CheckedChanged(object sender, System.EventArgs e)
		{
			// rdo_File and rdo_Resource share groupBox3, so each change raises both handlers.
			// Together they keep the file-naming and location panel enabled only for the file
			// format.
			pn_file.Enabled=!((RadioButton) sender).Checked;
		}

		private void rdo_File_CheckedChanged(object sender, System.EventArgs e)
		{
			pn_file.Enabled=((RadioButton) sender).Checked;
		}
		/// <summary>
		/// 获取操作系统版本
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class OSVersionInfo
		{
			/// <summary>
			/// Sequential layout matching the extended Windows version structure: the field order
			/// and the 128-character inline string must not change, or GetVersionEx writes values
			/// into the wrong fields.
			/// </summary>
			public int OSVersionInfoSize;
			public int majorVersion;
			public int minorVersion;
			public int buildNumber;
			public int platformId;
			 [ MarshalAs ( UnmanagedType.ByValTStr, SizeConst=128 ) ]
			public string versionString;
			public Int16 wServicePackMajor;
			public Int16 wServicePackMinor;
			public Int16 wSuiteMask;
			/// <summary>
			/// Product type read in All_Backup to decide whether account information is set on the
			/// scheduled task.
			/// </summary>
			public byte wProductType;
			public byte wReserved;
		}

		public class GetSysApi
		{
			/// <summary>
			/// Imports GetVersionEx from Kernel32. The structure is passed in and out so the API
			/// can fill the same object the caller reads.
			/// </summary>
			[DllImport("Kernel32.dll")]
			public static extern bool GetVersionEx([In, Out] OSVersionInfo osvi);
		}
		#endregion
	}
}
