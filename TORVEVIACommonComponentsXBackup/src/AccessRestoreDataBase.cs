/*
 * Lists the backup records and backup plans kept in the plan XML document from RestoreAccess,
 * restores the Access database from a chosen record, and manages the matching scheduled tasks on
 * the local machine. Loading, refreshing, adding and running a plan all reload that document into
 * the doc field and rebuild both lists through initBackFiles and initPlan. Each list row keeps its
 * XML element in Tag. Deleting a record or a plan edits those same elements and saves doc to the
 * path from getXMLPath, so the lists and doc must always come from the same load. A restore copies
 * either the record's file path or a decoded embedded copy over the databaseName path, and
 * btnInit_Click recreates scheduled tasks for automatic plans the scheduler no longer holds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using TaskScheduler;
using ORMapping.Utils;

namespace TORVEVIA.CommonComponents.XBackup
{
    /// <summary>
    /// 恢复ACCESS数据库的用户控件；
    /// </summary>
    /// 
    public class AccessRestoreDataBase : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ListView lvBackupFiles;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private System.Windows.Forms.ColumnHeader columnHeader9;
        private System.Windows.Forms.ListView lvPlans;
        private System.Windows.Forms.ColumnHeader columnHeader11;
        private System.Windows.Forms.ColumnHeader columnHeader10;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button btnInit;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Button btnPlanDel;
        private System.Windows.Forms.Button btnDel;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnFresh;
        /// <summary>
        /// Index of the column last sorted in lvBackupFiles, kept so its arrow can be stripped when
        /// another column is clicked; -1 means no column has been sorted yet.
        /// </summary>
        private int preColNO = -1;      //备份记录
        /// <summary>
        /// Same role as preColNO, but for lvPlans.
        /// </summary>
        private int planpreColNO = -1;      //备份计划
        /// <summary>
        /// Supplies the plan XML document and its save path, generates new task names, and
        /// decompresses embedded backups.
        /// </summary>
        private RestoreAccess objRestoreAccess = new RestoreAccess();
        /// <summary>
        /// The loaded plan document. List rows hold elements of it in Tag, and the delete handlers
        /// edit and save it, so every reload here is followed by a rebuild of both lists.
        /// </summary>
        private XmlDocument doc = null;
        /// <summary>
        /// Path of the Access database file that a restore overwrites; it is also shown in the
        /// label and in the restore messages.
        /// </summary>
        private string databaseName = "";
        /// <summary>
        /// Sort direction flag for lvBackupFiles. Being static, it is shared by every instance of
        /// this control and by all columns, so each click flips it no matter which column was
        /// clicked before.
        /// </summary>
        private static bool sort = false;
        /// <summary>
        /// Same static toggle for lvPlans, kept apart from the record list's flag.
        /// </summary>
        private static bool plansort = false;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Leaves databaseName empty; revertAccess uses databaseName as its copy destination, and
        /// only the other constructor sets it.
        /// </summary>
        public AccessRestoreDataBase()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="mydatabaseName">被还原的数据库名/备份计划关键字</param>
        public AccessRestoreDataBase(string mydatabaseName)
        {
            InitializeComponent();
            // Set before the Load handler runs, since that handler shows it and revertAccess later
            // copies onto it.
            databaseName = mydatabaseName;
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer components are released only on an explicit Dispose call, not when
            // disposing is false.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btnDel = new System.Windows.Forms.Button();
            this.lvBackupFiles = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.buttonOK = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnPlanDel = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.lvPlans = new System.Windows.Forms.ListView();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.btnInit = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnFresh = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(632, 376);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.btnFresh);
            this.tabPage1.Controls.Add(this.btnDel);
            this.tabPage1.Controls.Add(this.lvBackupFiles);
            this.tabPage1.Controls.Add(this.buttonOK);
            this.tabPage1.Location = new System.Drawing.Point(4, 21);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(624, 351);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "备份记录";
            // 
            // btnDel
            // 
            this.btnDel.Location = new System.Drawing.Point(560, 323);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(56, 24);
            this.btnDel.TabIndex = 9;
            this.btnDel.Text = "删除";
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // lvBackupFiles
            // 
            this.lvBackupFiles.CheckBoxes = true;
            this.lvBackupFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader11,
            this.columnHeader4,
            this.columnHeader5});
            this.lvBackupFiles.Dock = System.Windows.Forms.DockStyle.Top;
            this.lvBackupFiles.FullRowSelect = true;
            this.lvBackupFiles.GridLines = true;
            this.lvBackupFiles.HideSelection = false;
            this.lvBackupFiles.Location = new System.Drawing.Point(0, 0);
            this.lvBackupFiles.MultiSelect = false;
            this.lvBackupFiles.Name = "lvBackupFiles";
            this.lvBackupFiles.Size = new System.Drawing.Size(624, 320);
            this.lvBackupFiles.TabIndex = 2;
            this.lvBackupFiles.View = System.Windows.Forms.View.Details;
            this.lvBackupFiles.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvBackupFiles_ColumnClick);
            this.lvBackupFiles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvBackupFiles_ItemCheck);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "还原";
            this.columnHeader1.Width = 36;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "备份日期";
            this.columnHeader2.Width = 93;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "类型";
            this.columnHeader3.Width = 80;
            // 
            // columnHeader11
            // 
            this.columnHeader11.Text = "版本";
            this.columnHeader11.Width = 99;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "大小(KB)";
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader4.Width = 62;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "还原自";
            this.columnHeader5.Width = 249;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(484, 323);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(72, 24);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "确认(&Y)";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.btnAdd);
            this.tabPage2.Controls.Add(this.btnPlanDel);
            this.tabPage2.Controls.Add(this.btnRun);
            this.tabPage2.Controls.Add(this.lvPlans);
            this.tabPage2.Controls.Add(this.btnInit);
            this.tabPage2.Location = new System.Drawing.Point(4, 21);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(624, 351);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "备份计划";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(492, 323);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(56, 24);
            this.btnAdd.TabIndex = 9;
            this.btnAdd.Text = "新增";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnPlanDel
            // 
            this.btnPlanDel.Location = new System.Drawing.Point(552, 323);
            this.btnPlanDel.Name = "btnPlanDel";
            this.btnPlanDel.Size = new System.Drawing.Size(56, 24);
            this.btnPlanDel.TabIndex = 8;
            this.btnPlanDel.Text = "删除";
            this.btnPlanDel.Click += new System.EventHandler(this.btnPlanDel_Click);
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(424, 323);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(64, 24);
            this.btnRun.TabIndex = 7;
            this.btnRun.Text = "立即执行";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // lvPlans
            // 
            this.lvPlans.CheckBoxes = true;
            this.lvPlans.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8,
            this.columnHeader10,
            this.columnHeader9});
            this.lvPlans.Dock = System.Windows.Forms.DockStyle.Top;
            this.lvPlans.FullRowSelect = true;
            this.lvPlans.GridLines = true;
            this.lvPlans.HideSelection = false;
            this.lvPlans.Location = new System.Drawing.Point(0, 0);
            this.lvPlans.MultiSelect = false;
            this.lvPlans.Name = "lvPlans";
            this.lvPlans.Size = new System.Drawing.Size(624, 320);
            this.lvPlans.TabIndex = 3;
            this.lvPlans.View = System.Windows.Forms.View.Details;
            this.lvPlans.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvPlans_ColumnClick);
            this.lvPlans.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvPlans_ItemCheck);
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "序号";
            this.columnHeader6.Width = 36;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "备份时间间隔";
            this.columnHeader7.Width = 93;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "备份时间";
            this.columnHeader8.Width = 129;
            // 
            // columnHeader10
            // 
            this.columnHeader10.Text = "备份文件格式";
            this.columnHeader10.Width = 85;
            // 
            // columnHeader9
            // 
            this.columnHeader9.Text = "备份到";
            this.columnHeader9.Width = 277;
            // 
            // btnInit
            // 
            this.btnInit.Location = new System.Drawing.Point(8, 323);
            this.btnInit.Name = "btnInit";
            this.btnInit.Size = new System.Drawing.Size(88, 24);
            this.btnInit.TabIndex = 6;
            this.btnInit.Text = "恢复备份计划";
            this.btnInit.Click += new System.EventHandler(this.btnInit_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(552, 382);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 24);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "关闭(&C)";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 376);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(506, 43);
            this.label2.TabIndex = 17;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnFresh
            // 
            this.btnFresh.Location = new System.Drawing.Point(8, 323);
            this.btnFresh.Name = "btnFresh";
            this.btnFresh.Size = new System.Drawing.Size(72, 24);
            this.btnFresh.TabIndex = 10;
            this.btnFresh.Text = "刷新(&F)";
            this.btnFresh.Click += new System.EventHandler(this.btnFresh_Click);
            // 
            // AccessRestoreDataBase
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.tabControl1);
            this.Name = "AccessRestoreDataBase";
            this.Size = new System.Drawing.Size(630, 424);
            this.Load += new System.EventHandler(this.AccessRestoreDataBase_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// 取消操作
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            try
            {
                // ParentForm is null when the control is not on a form; that exception, like any
                // other from Close, is swallowed, so the button then does nothing.
                ParentForm.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 还原数据库操作
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Takes the first checked record. The ItemCheck handler keeps at most one row checked,
            // so this is the user's single choice.
            bool have = false;
            ListViewItem lvi = null;
            foreach (ListViewItem item in lvBackupFiles.Items)
            {
                if (item.Checked)
                {
                    have = true;
                    lvi = item;
                    break;
                }
            }
            if (!have)
            {
                MessageBox.Show("请选择要还原的备份记录！", "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show("确定使用所选择的备份记录还原数据库吗？", "询问..."
                , MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No) return;
            // The cursor and wait window are set before the blocking work, and w.Refresh paints
            // the window at once because the UI thread stays busy until the restore ends.
            this.Cursor = Cursors.WaitCursor;
            Wait w = new Wait();
            w.Message = "数据库(" + databaseName + ") 正在恢复中，请稍侯......";
            w.Show();
            w.Refresh();
            try
            {
                // Subitem 6 holds the plan's TargetType, stored past the six visible columns. Any
                // value other than "file" (case-insensitive) means the backup is embedded as
                // Base64 text in the BackupFile element. That text is decoded, passed through
                // UnZipData, written to a temporary .mdb in the application folder and restored
                // from there.
                if (lvi.SubItems[6].Text.Trim().ToLower() != "file")
                {
                    XmlElement ele = (XmlElement)lvi.Tag;
                    byte[] b = objRestoreAccess.UnZipData(Convert.FromBase64String(ele.InnerText));
                    // FileMode.Create truncates a longer temp file left behind from an earlier run.
                    FileStream f = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "iQSDBtmp.mdb", FileMode.Create, FileAccess.Write, FileShare.None);
                    f.Write(b, 0, b.Length);
                    f.Close();
                    revertAccess(AppDomain.CurrentDomain.BaseDirectory + "iQSDBtmp.mdb");
                    // Runs only when revertAccess succeeds; on failure the temporary file stays
                    // until the next embedded restore overwrites it.
                    System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + "iQSDBtmp.mdb");
                }
                else revertAccess(lvi.SubItems[5].Text);
                // The wait window is hidden before the success message so it does not cover it;
                // the Close call in finally then closes it on every path.
                w.Visible = false;
                MessageBox.Show(this, "还原数据库(" + databaseName + ") 成功！", "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Both the missing-source error and the copy error from revertAccess end here,
                // with the database left as it was before the copy was attempted.
                MessageBox.Show(this, "还原数据库(" + databaseName + ") 失败：" + ex.Message, "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                w.Close();
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// 还原ACCESS数据库
        /// </summary>
        /// <param name="sourceFile"></param>
        private void revertAccess(string sourceFile)
        {
            // The source is checked first, so a missing backup gives its own message instead of a
            // copy error.
            FileInfo file = new FileInfo(sourceFile);
            if (!file.Exists)
                throw new System.Exception("指定的ACCESS数据库不存在！");
            try
            {
                // Overwrites the database file at databaseName. A database held open by another
                // program makes the copy fail; that failure is rethrown with a hint to close other
                // programs and shown by buttonOK_Click.
                file.CopyTo(databaseName, true);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("还原ACCESS数据库失败，请确认其他程序退出,错误{0}", ex.Message));
            }
        }

        /// <summary>
        /// 加载
        /// </summary>
        private void AccessRestoreDataBase_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Any failure here ends in the message box, including a document without the
                // TaskList node, where SelectSingleNode returns null.
                this.label2.Text = "数据库：" + databaseName;
                doc = objRestoreAccess.loadPlanDocument();
                XmlNode note = doc.SelectSingleNode("ScheduledTasks/Scheduler/TaskList");
                XmlNodeList noteList = note.SelectNodes("Task");
                lvBackupFiles.Items.Clear();
                lvPlans.Items.Clear();
                // Both lists are built from the same node list, so a plan's records and its plan
                // row always come from one load.
                initBackFiles(noteList);
                initPlan(noteList);
            }
            catch (Exception ex)
            {
                MessageBox.Show("加载失败:" + ex.Message, "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// 初始化备份记录
        /// </summary>
        /// <param name="taskNodes"></param>
        private void initBackFiles(XmlNodeList taskNodes)
        {
            // Builds one row per BackupFile element of every Task. Tasks whose DelFlag marks them
            // deleted are included, so a plan's records stay listed after the plan is deleted.
            XmlNodeList fileNodeList = null;
            XmlNode fileNode = null;
            ListViewItem lvi = null;
            foreach (XmlElement planele in taskNodes)
            {
                fileNode = planele.SelectSingleNode("BackupFiles");
                // Tasks without a BackupFiles child, or with no BackupFile entries under it, add
                // no rows.
                if (fileNode == null) continue;
                fileNodeList = fileNode.SelectNodes("BackupFile");
                if (fileNodeList == null || fileNodeList.Count <= 0) continue;
                foreach (XmlElement item in fileNodeList)
                {
                    // Each row gets eight subitems. Subitems 6 (TargetType) and 7 (plan name) go
                    // past the six columns and are not shown, but buttonOK_Click and btnDel_Click
                    // read them.
                    lvi = new ListViewItem();
                    // Column 0 holds only the checkbox.
                    lvi.Text = "";
                    //备份日期
                    lvi.SubItems.Add(item.GetAttribute("time").Trim());
                    //类型
                    if (planele.GetAttribute("Kind").Trim().ToLower() == "auto")
                    {
                        // Automatic plans show their schedule type; an unknown Type shows as plain
                        // automatic, and any Kind other than auto shows as manual.
                        switch (planele.GetAttribute("Type").Trim().ToLower())
                        {
                            case "rundaily":
                                lvi.SubItems.Add("自动(每天)");
                                break;
                            case "runweekly":
                                lvi.SubItems.Add("自动(每周)");
                                break;
                            case "runmonthly":
                                lvi.SubItems.Add("自动(每月)");
                                break;
                            default:
                                lvi.SubItems.Add("自动");
                                break;
                        }
                    }
                    else
                        lvi.SubItems.Add("手动");
                    //版本
                    lvi.SubItems.Add(item.GetAttribute("Version").Trim());
                    //大小
                    lvi.SubItems.Add(item.GetAttribute("Size").Trim());
                    //路径
                    if (planele.SelectSingleNode("TargetType").InnerText.Trim().ToLower() != "file")
                        lvi.SubItems.Add("(嵌入的资源)");
                    else
                        lvi.SubItems.Add(item.InnerText);
                    //类型
                    lvi.SubItems.Add(planele.SelectSingleNode("TargetType").InnerText);
                    //备份计划名称
                    lvi.SubItems.Add(planele.GetAttribute("Name").Trim());
                    // Tag keeps the BackupFile element itself. buttonOK_Click decodes its text,
                    // and btnDel_Click removes it from its parent by matching the node reference.
                    lvi.Tag = item;
                    lvBackupFiles.Items.Add(lvi);
                }
            }
        }

        /// <summary>
        /// 初始化备份计划
        /// </summary>
        /// <param name="nodes"></param>
        private void initPlan(XmlNodeList nodes)
        {
            ListViewItem lvi = null;
            Scheduler schedule = null;
            string computerName = "";
            // computerName is empty, so the local scheduler is used.
            if (computerName == "")	//本机
                schedule = new Scheduler();
            else
                schedule = new Scheduler(computerName);	//其他计算机
            // Row numbers count only the plans that are listed, so they stay consecutive when
            // plans are skipped.
            int i = 1;
            Task task;
            XmlElement element = null;
            foreach (XmlElement item in nodes)
            {
                element = null;
                // A plan is listed only when the scheduler has a task under its trimmed Name. The
                // task object is disposed at once, since only its existence matters here.
                task = schedule.Tasks[item.GetAttribute("Name").Trim()];
                if (task != null)
                {
                    element = item;
                    task.Dispose();
                    task = null;
                }
                if (element == null) continue;
                // GetAttribute returns an empty string for a missing attribute, so a plan is shown
                // only when DelFlag is present and reads "false" in any letter case.
                if (element.GetAttribute("DelFlag").Trim().ToLower() != "false") continue;
                lvi = new ListViewItem();
                lvi.Text = i.ToString();
                i++;
                // Column 1 gets the interval and column 2 the time.
                switch (element.GetAttribute("Type").Trim().ToLower())
                {
                    case "rundaily":
                        lvi.SubItems.Add("每天");
                        // Hour and minute are joined exactly as stored, without padding, so
                        // BeginHour 2 and BeginMinute 5 give "2:5".
                        lvi.SubItems.Add(element.SelectSingleNode("BeginHour").InnerText.Trim() + ":" + element.SelectSingleNode("BeginMinute").InnerText.Trim());
                        break;
                    case "runweekly":
                        lvi.SubItems.Add("每周");
                        // DaysOfTheWeek is a comma list with 1 = Monday through 7 = Sunday.
                        // Unknown values fall back to Monday; the empty entry after the trailing comma is
                        // skipped. For example, "1,3," becomes
                        // "星期一|星期三|".
                        string[] keys = element.SelectSingleNode("DaysOfTheWeek").InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        string dayofweek = "";
                        for (int j = 0; j < keys.Length; j++)
                        {
                            switch (keys[j].Trim())
                            {
                                case "1":
                                    dayofweek += "星期一|";
                                    break;
                                case "2":
                                    dayofweek += "星期二|";
                                    break;
                                case "3":
                                    dayofweek += "星期三|";
                                    break;
                                case "4":
                                    dayofweek += "星期四|";
                                    break;
                                case "5":
                                    dayofweek += "星期五|";
                                    break;
                                case "6":
                                    dayofweek += "星期六|";
                                    break;
                                case "7":
                                    dayofweek += "星期日|";
                                    break;
                                default:
                                    dayofweek += "星期一|";
                                    break;
                            }
                        }
                        // The days come first, then the time, giving for example "星期一|星期三|2:30".
                        lvi.SubItems.Add(dayofweek + element.SelectSingleNode("BeginHour").InnerText.Trim() + ":" + element.SelectSingleNode("BeginMinute").InnerText.Trim());
                        break;
                    case "runmonthly":
                        lvi.SubItems.Add("每月");
                        // BeginDay 15, BeginHour 3 and BeginMinute 30 give "15号  3:30".
                        lvi.SubItems.Add(element.SelectSingleNode("BeginDay").InnerText.Trim() + "号  " + element.SelectSingleNode("BeginHour").InnerText.Trim() + ":" + element.SelectSingleNode("BeginMinute").InnerText.Trim());
                        break;
                    default:
                        // An unknown Type adds only one empty subitem. The format and target then
                        // land one column to the left, in the time and format columns.
                        lvi.SubItems.Add("");
                        break;
                }
                //备份类型
                if (element.SelectSingleNode("TargetType").InnerText.Trim().ToLower() != "file")
                {
                    lvi.SubItems.Add("嵌入的资源");
                    lvi.SubItems.Add("(嵌入的资源)");
                }
                else
                {
                    lvi.SubItems.Add("文件");
                    lvi.SubItems.Add(element.SelectSingleNode("TargetPath").InnerText.Trim());
                }
                // Tag keeps the Task element; btnRun_Click reads its Name, and btnPlanDel_Click
                // reads its Name and sets its DelFlag.
                lvi.Tag = element;
                lvPlans.Items.Add(lvi);
            }
            schedule = null;
        }

        /// <summary>
        /// 控制选择
        /// </summary>
        private void lvBackupFiles_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // ItemCheck fires before the state changes. An uncheck passes through unchanged, while
            // a check unchecks every other item so that at most one stays checked.
            if (e.NewValue != CheckState.Checked) return;
            // The handler is detached while other items are unchecked, so those changes do not
            // re-enter it.
            lvBackupFiles.ItemCheck -= new ItemCheckEventHandler(lvBackupFiles_ItemCheck);
            foreach (ListViewItem item in lvBackupFiles.CheckedItems)
            {
                if (item.Checked)
                    item.Checked = false;
            }
            // Sets the clicked item to the value in e.NewValue, which the ListView applies anyway
            // after the handler returns.
            lvBackupFiles.Items[e.Index].Checked = true;
            lvBackupFiles.ItemCheck += new ItemCheckEventHandler(lvBackupFiles_ItemCheck);
        }

        /// <summary>
        /// 按栏目排序
        /// </summary>
        private void lvBackupFiles_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // An empty list is not sorted, and its headers keep their text.
            if (lvBackupFiles.Items.Count <= 0) return;
            // PadLeft(4) puts three spaces before the arrow, so "类型" becomes "类型   ▲". TrimEnd on
            // those same characters strips the arrow before a new one is added, so repeated clicks
            // never stack arrows.
            string arrowDown = '▼'.ToString().PadLeft(4, ' ');
            string arrowUp = '▲'.ToString().PadLeft(4, ' ');
            string head;
            int itemCount = lvBackupFiles.Items.Count;
            // The shared flag flips on every click. The first click on any column sets it to true
            // and shows ▲, and the next click shows ▼, even when it is on another column.
            if (sort == false)
            {
                sort = true;
                head = lvBackupFiles.Columns[e.Column].Text.TrimEnd('▼', '▲', ' ');
                lvBackupFiles.Columns[e.Column].Text = head + arrowUp;
            }
            else if (sort == true)
            {
                sort = false;
                head = lvBackupFiles.Columns[e.Column].Text.TrimEnd('▼', '▲', ' ');
                lvBackupFiles.Columns[e.Column].Text = head + arrowDown;
            }
            // ListViewItemComparer receives the column and the flag; assigning it to
            // ListViewItemSorter and calling Sort reorders the rows.
            lvBackupFiles.ListViewItemSorter = new ListViewItemComparer(e.Column, sort);
            lvBackupFiles.Sort();
            // When a different column was sorted before, its header loses its arrow, so only the
            // current column shows one.
            if (preColNO != -1)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    lvBackupFiles.Items[i].UseItemStyleForSubItems = false;
                    if (e.Column != preColNO)
                        lvBackupFiles.Columns[preColNO].Text = lvBackupFiles.Columns[preColNO].Text.TrimEnd('▼', '▲', ' ');
                }
            }
            // Records the current column so the next click can clear its arrow.
            for (int i = 0; i < itemCount; i++)
            {
                lvBackupFiles.Items[i].UseItemStyleForSubItems = false;
                preColNO = e.Column;
            }
        }

        /// <summary>
        /// 增加备份方案
        /// </summary>
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            // When the backup dialog closes with OK, the document is reloaded and both lists are
            // rebuilt, so a new plan or record appears; any other result changes nothing.
            AccessBackup f = new AccessBackup();
            if (f.ShowDialog() == DialogResult.OK)
            {
                doc = objRestoreAccess.loadPlanDocument();
                XmlNode note = doc.SelectSingleNode("ScheduledTasks/Scheduler/TaskList");
                XmlNodeList noteList = note.SelectNodes("Task");
                lvBackupFiles.Items.Clear();
                lvPlans.Items.Clear();
                initBackFiles(noteList);
                initPlan(noteList);
            }
        }

        /// <summary>
        /// 删除备份记录
        /// </summary>
        private void btnDel_Click(object sender, System.EventArgs e)
        {
            // Takes the single checked record, found the same way as in buttonOK_Click.
            bool have = false;
            ListViewItem lvi = null;
            foreach (ListViewItem item in lvBackupFiles.Items)
            {
                if (item.Checked)
                {
                    have = true;
                    lvi = item;
                    break;
                }
            }
            if (!have)
            {
                MessageBox.Show("请选择要删除的备份记录！", "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show("确定删除选择的备份记录吗？", "询问..."
                , MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No) return;
            try
            {
                // Index 7 is the plan name. Matching is case-insensitive; every manual backup is a
                // plan of the same name, so the plan must also be the one that holds the record.
                string planname = lvi.SubItems[7].Text.Trim().ToLower();
                // Searches doc, the document the lists were built from. The parent-node test
                // compares references, so it matches only while lvi.Tag is an element of this same
                // doc.
                XmlNode note = doc.SelectSingleNode("ScheduledTasks/Scheduler/TaskList");
                XmlNodeList noteList = note.SelectNodes("Task");
                foreach (XmlElement item in noteList)
                {
                    if (item.GetAttribute("Name").Trim().ToLower() == planname && item.SelectSingleNode("BackupFiles") == ((XmlNode)lvi.Tag).ParentNode)
                    {
                        XmlNode fileNode = item.SelectSingleNode("BackupFiles");
                        if (fileNode != null)
                            fileNode.RemoveChild((XmlElement)lvi.Tag);
                        // Saves the whole document to the path from getXMLPath.
                        doc.Save(objRestoreAccess.getXMLPath());
                        break;
                    }

                }
                // The row is removed from the list even when no plan matched and nothing was
                // saved.
                lvBackupFiles.Items.Remove(lvi);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("删除备份记录失败，错误{0}", ex.Message), "提示..."
                    , MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 立刻执行备份计划
        /// </summary>
        private void btnRun_Click(object sender, System.EventArgs e)
        {
            // Takes the single checked plan; lvPlans_ItemCheck keeps at most one row checked.
            bool have = false;
            ListViewItem lvi = null;
            foreach (ListViewItem item in lvPlans.Items)
            {
                if (item.Checked)
                {
                    have = true;
                    lvi = item;
                    break;
                }
            }
            if (!have)
            {
                MessageBox.Show("请选择要立刻执行的备份计划！", "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Scheduler schedule = null;
            string computerName = "";
            // The wait window stays open while the task is started and the lists are reloaded.
            Wait w = new Wait();
            w.Message = "备份计划 正在执行中，请稍侯......";
            w.Show();
            w.Refresh();
            Task task = null;
            try
            {
                if (computerName == "")	//本机
                    schedule = new Scheduler();
                else
                    schedule = new Scheduler(computerName);	//其他计算机
                // Looks up the scheduled task by the untrimmed Name attribute. A missing task
                // gives null, as initPlan also expects, and the Run call then throws into the
                // catch.
                task = schedule.Tasks[((XmlElement)lvi.Tag).Attributes["Name"].Value];
                task.Run();
                // Reloads and rebuilds both lists after the task is started, so any records
                // written by then appear.
                doc = objRestoreAccess.loadPlanDocument();
                XmlNode note = doc.SelectSingleNode("ScheduledTasks/Scheduler/TaskList");
                XmlNodeList noteList = note.SelectNodes("Task");
                lvBackupFiles.Items.Clear();
                lvPlans.Items.Clear();
                initBackFiles(noteList);
                initPlan(noteList);
                w.Close();
                this.Cursor = Cursors.Default;
                MessageBox.Show("备份计划执行成功!", "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                w.Close();
                this.Cursor = Cursors.Default;
                MessageBox.Show(string.Format("执行备份计划失败，错误{0}", ex.Message), "提示..."
                    , MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // The cursor reset and the task disposal run on both success and failure.
                this.Cursor = Cursors.Default;
                if (task != null) task.Dispose();
                if (schedule != null)
                    schedule = null;
            }
        }

        /// <summary>
        /// 删除备份计划
        /// </summary>
        private void btnPlanDel_Click(object sender, System.EventArgs e)
        {
            // Takes the single checked plan, found the same way as in btnRun_Click.
            bool have = false;
            ListViewItem lvi = null;
            foreach (ListViewItem item in lvPlans.Items)
            {
                if (item.Checked)
                {
                    have = true;
                    lvi = item;
                    break;
                }
            }
            if (!have)
            {
                MessageBox.Show("请选择要删除的备份计划！", "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show("确定删除选择的备份计划吗？", "询问..."
                , MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No) return;
            Scheduler schedule = null;
            string computerName = "";
            try
            {
                if (computerName == "")	//本机
                    schedule = new Scheduler();
                else
                    schedule = new Scheduler(computerName);	//其他计算机
                // The scheduled task is removed first; if that throws, the XML is left unchanged.
                schedule.Tasks.Delete(((XmlElement)lvi.Tag).Attributes["Name"].Value);
                ((XmlElement)lvi.Tag).Attributes["DelFlag"].Value = "true";
                // DelFlag is set to true before saving, so the plan stays in the document.
                // initPlan then hides it, btnInit_Click skips it, and initBackFiles still lists
                // its records.
                doc.Save(objRestoreAccess.getXMLPath());
                // The row is removed only after the delete and the save both succeed.
                lvPlans.Items.Remove(lvi);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("删除备份计划失败，错误{0}", ex.Message), "提示..."
                    , MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (schedule != null)
                    schedule = null;
            }
        }

        /// <summary>
        /// 控制选择
        /// </summary>
        private void lvPlans_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // Uses the same single-check rule as lvBackupFiles_ItemCheck, detaching itself while
            // it unchecks the other rows.
            if (e.NewValue != CheckState.Checked) return;
            lvPlans.ItemCheck -= new ItemCheckEventHandler(lvPlans_ItemCheck);
            foreach (ListViewItem item in lvPlans.CheckedItems)
            {
                if (item.Checked)
                    item.Checked = false;
            }
            lvPlans.Items[e.Index].Checked = true;
            lvPlans.ItemCheck += new ItemCheckEventHandler(lvPlans_ItemCheck);
        }

        /// <summary>
        /// 恢复备份计划
        /// </summary>
        private void btnInit_Click(object sender, System.EventArgs e)
        {
            // Recreates scheduled tasks from the plan document without changing the document.
            Scheduler schedule = null;
            string computerName = "";
            XmlElement element = null;
            Task task = null;
            Wait w = new Wait();
            w.Message = "备份计划 正在恢复中，请稍侯......";
            w.Show();
            w.Refresh();
            try
            {
                // The plans are read into a document of their own, so the listed items keep
                // pointing at the document that a later delete edits and saves.
                XmlDocument planDoc = objRestoreAccess.loadPlanDocument();
                XmlNode note = planDoc.SelectSingleNode("ScheduledTasks/Scheduler/TaskList");
                XmlNodeList noteList = note.SelectNodes("Task");
                if (computerName == "")	//本机
                    schedule = new Scheduler();
                else
                    schedule = new Scheduler(computerName);	//其他计算机
                // Each plan whose name the scheduler lacks, whose DelFlag reads false and whose
                // Kind is auto gets a new task; manual plans are never scheduled.
                foreach (XmlElement item in noteList)
                {
                    bool have = false;
                    // Existing tasks are only looked up and disposed; a plan that still has its
                    // task is left as it is.
                    Task existingTask = schedule.Tasks[item.GetAttribute("Name").Trim()];
                    if (existingTask != null)
                    {
                        have = true;
                        existingTask.Dispose();
                        existingTask = null;
                    }
                    if (have) continue;
                    element = item;
                    if (element.GetAttribute("DelFlag").Trim().ToLower() != "false") continue;
                    if (element.GetAttribute("Kind").Trim().ToLower() != "auto") continue;
                    switch (element.GetAttribute("Type").Trim().ToLower())
                    {
                        case "rundaily":
                            // The new task is named by GetTaskName for the given schedule type,
                            // not by the plan's Name attribute.
                            task = schedule.Tasks.NewTask(objRestoreAccess.GetTaskName(schedule, "RunDaily"));
                            // Only the hour and minute of beginTime reach the trigger; the date
                            // and seconds are dropped. int.Parse throws on a non-numeric BeginHour
                            // or BeginMinute, which stops the loop after earlier plans' tasks are
                            // already saved.
                            DateTime beginTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(element.SelectSingleNode("BeginHour").InnerText), int.Parse(element.SelectSingleNode("BeginMinute").InnerText), DateTime.Now.Second);
                            task.Triggers.Add(new DailyTrigger((short)beginTime.Hour, (short)beginTime.Minute, 1));
                            task.Comment = "iQS数据库每天备份计划";
                            break;
                        case "runweekly":
                            // dayMask ORs together the flags of the listed days only to check that
                            // at least one day is given; the triggers are added one per entry
                            // further down. For "2,5," the mask has Tuesday and Friday set.
                            int dayMask = 0;
                            string[] keys = element.SelectSingleNode("DaysOfTheWeek").InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int j = 0; j < keys.Length; j++)
                            {
                                switch (keys[j].Trim())
                                {
                                    case "1":
                                        dayMask = dayMask | (int)DaysOfTheWeek.Monday;
                                        break;
                                    case "2":
                                        dayMask = dayMask | (int)DaysOfTheWeek.Tuesday;
                                        break;
                                    case "3":
                                        dayMask = dayMask | (int)DaysOfTheWeek.Wednesday;
                                        break;
                                    case "4":
                                        dayMask = dayMask | (int)DaysOfTheWeek.Thursday;
                                        break;
                                    case "5":
                                        dayMask = dayMask | (int)DaysOfTheWeek.Friday;
                                        break;
                                    case "6":
                                        dayMask = dayMask | (int)DaysOfTheWeek.Saturday;
                                        break;
                                    case "7":
                                        dayMask = dayMask | (int)DaysOfTheWeek.Sunday;
                                        break;
                                    default:
                                        dayMask = dayMask | (int)DaysOfTheWeek.Monday;
                                        break;
                                }
                            }
                            // The empty entry after the trailing comma is skipped, so an empty list
                            // of days leaves dayMask at 0.
                            if (dayMask == 0) throw new Exception("请确定在星期几进行备份");
                            task = schedule.Tasks.NewTask(objRestoreAccess.GetTaskName(schedule, "RunWeekly"));
                            DateTime beginTime1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(element.SelectSingleNode("BeginHour").InnerText), int.Parse(element.SelectSingleNode("BeginMinute").InnerText), DateTime.Now.Second);
                            // Adds one WeeklyTrigger per listed day, each at the same hour and
                            // minute. An unknown entry schedules Monday, so "3,x" gives a
                            // Wednesday and a Monday trigger.
                            for (int j = 0; j < keys.Length; j++)
                            {
                                switch (keys[j].Trim())
                                {
                                    case "1":
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Monday));
                                        break;
                                    case "2":
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Tuesday));
                                        break;
                                    case "3":
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Wednesday));
                                        break;
                                    case "4":
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Thursday));
                                        break;
                                    case "5":
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Friday));
                                        break;
                                    case "6":
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Saturday));
                                        break;
                                    case "7":
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Sunday));
                                        break;
                                    default:
                                        task.Triggers.Add(new WeeklyTrigger((short)beginTime1.Hour, (short)beginTime1.Minute, DaysOfTheWeek.Monday));
                                        break;
                                }
                            }
                            task.Comment = "iQS数据库周备份计划";
                            break;
                        case "runmonthly":
                            task = schedule.Tasks.NewTask(objRestoreAccess.GetTaskName(schedule, "RunMonthly"));
                            DateTime beginTime2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(element.SelectSingleNode("BeginHour").InnerText), int.Parse(element.SelectSingleNode("BeginMinute").InnerText), DateTime.Now.Second);
                            // The trigger gets a single day of the month taken from BeginDay;
                            // Convert.ToInt32 throws on non-numeric text.
                            int[] days = new int[] { Convert.ToInt32(element.SelectSingleNode("BeginDay").InnerText) };
                            task.Triggers.Add(new MonthlyTrigger((short)beginTime2.Hour, (short)beginTime2.Minute, days));
                            task.Comment = "iQS数据库月备份计划";
                            break;
                    }
                    // For any Type other than the three handled above, task is still null.
                    task.ApplicationName = "DBBackupPlan.exe";
                    // The task runs the backup program from the configured base directory.
                    task.WorkingDirectory = ORMapping.Utils.AppConfigurationSettings.BaseDirectory;
                    task.SetAccountInformation("", null); //在系统账户下运行
                    task.IdleWaitMinutes = 10;
                    // A single run may last at most two and a half hours.
                    task.MaxRunTime = new TimeSpan(2, 30, 0);
                    task.Priority = System.Diagnostics.ProcessPriorityClass.Normal;
                    // The task's own generated name is passed as its parameters.
                    task.Parameters = task.Name;
                    task.Flags = TaskFlags.Interactive;
                    task.IdleWaitDeadlineMinutes = 20;
                    task.Creator = "iQS";
                    // Save writes the task to the scheduler. The task is then disposed and
                    // cleared, so the finally block does not dispose it a second time.
                    task.Save();
                    task.Dispose();
                    task = null;
                }
                // The lists are not rebuilt here, so new tasks show in the plan list only after a
                // later reload, such as Refresh or Add.
                w.Close();
            }
            catch (Exception ex)
            {
                // The wait window is closed before the error message; tasks saved for earlier
                // plans stay in the scheduler.
                w.Close();
                this.Cursor = Cursors.Default;
                MessageBox.Show(string.Format("恢复备份计划失败，错误{0}", ex.Message), "提示..."
                    , MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                this.Cursor = Cursors.Default;
                // A task left unsaved by an error is disposed here; saved ones are disposed in the loop.
                if (task != null) task.Dispose();
                schedule = null;
            }
        }

        /// <summary>
        /// 按栏目排序
        /// </summary>
        private void lvPlans_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // Works like lvBackupFiles_ColumnClick, but uses plansort and planpreColNO, so the
            // plan list's direction and arrow are tracked apart from the record list's.
            if (lvPlans.Items.Count <= 0) return;
            string arrowDown = '▼'.ToString().PadLeft(4, ' ');
            string arrowUp = '▲'.ToString().PadLeft(4, ' ');
            string head;
            int itemCount = lvPlans.Items.Count;
            if (plansort == false)
            {
                plansort = true;
                head = lvPlans.Columns[e.Column].Text.TrimEnd('▼', '▲', ' ');
                lvPlans.Columns[e.Column].Text = head + arrowUp;
            }
            else if (plansort == true)
            {
                plansort = false;
                head = lvPlans.Columns[e.Column].Text.TrimEnd('▼', '▲', ' ');
                lvPlans.Columns[e.Column].Text = head + arrowDown;
            }
            lvPlans.ListViewItemSorter = new ListViewItemComparer(e.Column, plansort);
            lvPlans.Sort();
            if (planpreColNO != -1)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    lvPlans.Items[i].UseItemStyleForSubItems = false;
                    if (e.Column != planpreColNO)
                        lvPlans.Columns[planpreColNO].Text = lvPlans.Columns[planpreColNO].Text.TrimEnd('▼', '▲', ' ');
                }
            }
            for (int i = 0; i < itemCount; i++)
            {
                lvPlans.Items[i].UseItemStyleForSubItems = false;
                planpreColNO = e.Column;
            }
        }

        /// <summary>
        /// Reloads the document and rebuilds both lists like the Load handler, but leaves the
        /// database label as it is.
        /// </summary>
        private void btnFresh_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Replacing doc together with the rows keeps later deletes working on the elements
                // the new rows point to.
                doc = objRestoreAccess.loadPlanDocument();
                XmlNode note = doc.SelectSingleNode("ScheduledTasks/Scheduler/TaskList");
                XmlNodeList noteList = note.SelectNodes("Task");
                lvBackupFiles.Items.Clear();
                lvPlans.Items.Clear();
                initBackFiles(noteList);
                initPlan(noteList);
            }
            catch (Exception ex)
            {
                MessageBox.Show("加载失败:" + ex.Message, "提示"
                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
