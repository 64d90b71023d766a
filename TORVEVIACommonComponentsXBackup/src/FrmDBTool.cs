/*
 * Runs a two-tab wizard that backs up or restores the application's database. On load it asks the
 * platform stub stored in the AppDomain for database details: a SQL client provider sets iDBType
 * to 1 and keeps the server and credentials, and any other provider leaves it at 0 for an Access
 * file. The Next and Prev buttons move between tabs. DataTab_SelectedIndexChanged enables Start
 * only on the last tab and shows the path controls that fit the chosen operation and database
 * type. btnStart_Click then dispatches either to file-copy routines for the Access .mdb or to
 * BackupSQL and revertSQL. DataInput and DataOutput move table data as semicolon-separated INSERT
 * scripts built by the WriteSql_ writers, and they share datacount, the progress bar and a
 * temporary 48-pixel growth of the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using ORMapping.Accesslayer.DataProvider;
using iCSP.Stub;
namespace TORVEVIA.CommonComponents.XBackup
{
	public partial class FrmDBTool : System.Windows.Forms.Form
	{
		private TabPage tabPage1;
		private TabPage tabPage3;
		private OpenFileDialog openFileDialog1;
		private TabControl DataTab;
		private Button btnNext;
		private Button btnStart;
		private Button btnClose;
		private Button btnP;
		private RadioButton rdoredo;
		private RadioButton rdoBack;
		private TextBox txttarget;
		private TextBox txtsource;
		private Button btntarget;
		private Button btnsource;
		private FolderBrowserDialog folderBrowserDialog1;
		private Label label1;
		private ProgressBar pBar1;
		private Label label2;

		//ES3000DB数据库地址
		string ServerInfo = "";
		/// <summary>
		/// UserInfo and PassInfo, like ServerInfo, are set in FrmMain_Load only when the provider
		/// is SQL client; for an Access database they stay empty.
		/// </summary>
		string UserInfo = "";
		string PassInfo = "";


		/// <summary>
		/// For a SQL client provider, FrmMain_Load replaces this default with the data source
		/// reported by the platform.
		/// </summary>
		String strDBName = "telnoto_iQS"; //数据库名称
		/// <summary>
		/// Every operational branch in the form switches on this value, and FrmMain_Load sets it
		/// before any button can act.
		/// </summary>
		int iDBType = 0; //0,表示ACCCESS;1表示MSDE
		/// <summary>
		/// Reset to zero at the start of each import or export, then counts statements executed by
		/// DataInput or rows written by the two WriteSql_ methods.
		/// </summary>
		long datacount = 0;
		private Label lblTarget;
		private Label lblSource;
		private Label lblSpection;
		#region 窗口代码
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmDBTool()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();


		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// txtsource and txttarget share the point (128,16), and btnsource and btntarget share
		/// (320,16), so only one pair may be visible at a time. pBar1 (y 272, height 23) and label1
		/// (y 248) lie below the 247-pixel client height. They show only while a routine enlarges
		/// the form by 48 pixels: 247 + 48 = 295, which equals 272 + 23.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager (typeof(FrmDBTool));
			this.btnStart = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.DataTab = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.rdoredo = new System.Windows.Forms.RadioButton();
			this.rdoBack = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.lblSpection = new System.Windows.Forms.Label();
			this.lblSource = new System.Windows.Forms.Label();
			this.lblTarget = new System.Windows.Forms.Label();
			this.btntarget = new System.Windows.Forms.Button();
			this.txttarget = new System.Windows.Forms.TextBox();
			this.btnsource = new System.Windows.Forms.Button();
			this.txtsource = new System.Windows.Forms.TextBox();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnP = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.pBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.DataTab.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point(192, 208);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(72, 24);
			this.btnStart.TabIndex = 1;
			this.btnStart.Text = "开始(&S)";
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(280, 208);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 24);
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "关闭(&C)";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// DataTab
			// 
			this.DataTab.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.tabPage1,
																				  this.tabPage3});
			this.DataTab.Location = new System.Drawing.Point(8, 8);
			this.DataTab.Name = "DataTab";
			this.DataTab.SelectedIndex = 0;
			this.DataTab.Size = new System.Drawing.Size(488, 192);
			this.DataTab.TabIndex = 3;
			this.DataTab.SelectedIndexChanged += new System.EventHandler(this.DataTab_SelectedIndexChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.rdoredo,
																				   this.rdoBack,
																				   this.label2});
			this.tabPage1.Location = new System.Drawing.Point(4, 21);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(480, 167);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "选择操作类型";
			// 
			// rdoredo
			// 
			this.rdoredo.Location = new System.Drawing.Point(48, 88);
			this.rdoredo.Name = "rdoredo";
			this.rdoredo.Size = new System.Drawing.Size(96, 32);
			this.rdoredo.TabIndex = 1;
			this.rdoredo.Text = "还原数据库";
			this.rdoredo.Click += new System.EventHandler(this.rdoredo_Click);
			// 
			// rdoBack
			// 
			this.rdoBack.Checked = true;
			this.rdoBack.Location = new System.Drawing.Point(48, 24);
			this.rdoBack.Name = "rdoBack";
			this.rdoBack.Size = new System.Drawing.Size(96, 40);
			this.rdoBack.TabIndex = 0;
			this.rdoBack.TabStop = true;
			this.rdoBack.Text = "备份数据库";
			this.rdoBack.Click += new System.EventHandler(this.rdoBack_Click);
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(160, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 48);
			this.label2.TabIndex = 2;
			this.label2.Text = "注意：请在服务器上进行备份操作，否则会出错！";
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.lblSpection,
																				   this.lblSource,
																				   this.lblTarget,
																				   this.btntarget,
																				   this.txttarget,
																				   this.btnsource,
																				   this.txtsource});
			this.tabPage3.Location = new System.Drawing.Point(4, 21);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(480, 167);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "选择路径";
			// 
			// lblSpection
			// 
			this.lblSpection.ForeColor = System.Drawing.Color.Red;
			this.lblSpection.Location = new System.Drawing.Point(48, 96);
			this.lblSpection.Name = "lblSpection";
			this.lblSpection.Size = new System.Drawing.Size(312, 24);
			this.lblSpection.TabIndex = 8;
			this.lblSpection.Text = "注意：备份或还原的数据库名为telnoto_iQS.mdb";
			this.lblSpection.Visible = false;
			// 
			// lblSource
			// 
			this.lblSource.Location = new System.Drawing.Point(16, 16);
			this.lblSource.Name = "lblSource";
			this.lblSource.Size = new System.Drawing.Size(112, 23);
			this.lblSource.TabIndex = 7;
			this.lblSource.Text = "数据库文件：";
			this.lblSource.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblTarget
			// 
			this.lblTarget.Location = new System.Drawing.Point(56, 16);
			this.lblTarget.Name = "lblTarget";
			this.lblTarget.Size = new System.Drawing.Size(72, 23);
			this.lblTarget.TabIndex = 6;
			this.lblTarget.Text = "目标路径：";
			this.lblTarget.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btntarget
			// 
			this.btntarget.Location = new System.Drawing.Point(320, 16);
			this.btntarget.Name = "btntarget";
			this.btntarget.Size = new System.Drawing.Size(32, 21);
			this.btntarget.TabIndex = 5;
			this.btntarget.Text = "...";
			this.btntarget.Click += new System.EventHandler(this.btntarget_Click);
			// 
			// txttarget
			// 
			this.txttarget.Location = new System.Drawing.Point(128, 16);
			this.txttarget.Name = "txttarget";
			this.txttarget.Size = new System.Drawing.Size(192, 21);
			this.txttarget.TabIndex = 4;
			this.txttarget.Text = "";
			// 
			// btnsource
			// 
			this.btnsource.Location = new System.Drawing.Point(320, 16);
			this.btnsource.Name = "btnsource";
			this.btnsource.Size = new System.Drawing.Size(32, 21);
			this.btnsource.TabIndex = 2;
			this.btnsource.Text = "...";
			this.btnsource.Click += new System.EventHandler(this.btnsource_Click);
			// 
			// txtsource
			// 
			this.txtsource.Location = new System.Drawing.Point(128, 16);
			this.txtsource.Name = "txtsource";
			this.txtsource.Size = new System.Drawing.Size(192, 21);
			this.txtsource.TabIndex = 1;
			this.txtsource.Text = "";
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(112, 208);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(72, 24);
			this.btnNext.TabIndex = 4;
			this.btnNext.Text = "下一步(&N)";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnP
			// 
			this.btnP.Location = new System.Drawing.Point(24, 208);
			this.btnP.Name = "btnP";
			this.btnP.Size = new System.Drawing.Size(72, 24);
			this.btnP.TabIndex = 5;
			this.btnP.Text = "上一步(&P)";
			this.btnP.Click += new System.EventHandler(this.btnP_Click);
			// 
			// pBar1
			// 
			this.pBar1.Location = new System.Drawing.Point(8, 272);
			this.pBar1.Name = "pBar1";
			this.pBar1.Size = new System.Drawing.Size(392, 23);
			this.pBar1.TabIndex = 6;
			this.pBar1.Visible = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 248);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(394, 17);
			this.label1.TabIndex = 7;
			this.label1.Text = "正在进行档案库的数据备份，这可能需要几秒到几十的时间，请稍候...";
			this.label1.Visible = false;
			// 
			// FrmDBTool
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(386, 247);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1,
																		  this.pBar1,
																		  this.btnP,
																		  this.btnNext,
																		  this.DataTab,
																		  this.btnClose,
																		  this.btnStart});
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmDBTool";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "数据备份与还原工具";
			this.Load += new System.EventHandler(this.FrmMain_Load);
			this.DataTab.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Prev is enabled everywhere except tab 0. Start is enabled only on index TabCount-1,
		/// which is 1 with the two tabs here, and Next is disabled there. The rest picks which of
		/// the overlapping path controls to show for the checked operation and iDBType.
		/// </summary>
		private void DataTab_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(DataTab.SelectedIndex==0)
				btnP.Enabled = false;
			else
				btnP.Enabled = true;

			if(DataTab.SelectedIndex==DataTab.TabCount-1)
			{
				btnNext.Enabled = false;
				btnStart.Enabled = true;
			}
			else
			{
				btnStart.Enabled = false;
				btnNext.Enabled = true;
			}
			
			//备份数据库，选择路径
			if(rdoBack.Checked)
				if(iDBType==0)//ACCESS类型
				{
					// An Access backup needs only a target folder, because BackupAccess finds the
					// source .mdb at a fixed path, so the source trio is hidden and the file-name
					// note is shown.
					btnsource.Visible =false;
					txtsource.Visible =false;
					lblSource.Visible =false;

					btntarget.Visible =true;
					txttarget.Visible =true;
					lblTarget.Visible = true;
					lblSpection.Visible = true;
				}
				else//MSDE或sql server类型
				{

					// A SQL backup reuses the source text box, relabelled, as the backup file to
					// pick; the target folder controls stay hidden because they share its
					// position.
					lblSource.Text = "备份文件：";
					lblSource.Visible=true;
					txtsource.Visible =true;
					btnsource.Visible =true;
					txttarget.Visible=false;
					btntarget.Visible=false;
					lblSpection.Visible =false;
					lblTarget.Visible=false;

				}

		
			//还原数据库，选择路径
			if(rdoredo.Checked)
				if(iDBType==0)//ACCESS类型
				{
					// An Access restore asks for the .mdb to copy back, so the source controls
					// replace the target ones, and the note about the required file name stays
					// visible.
					txtsource.Visible =true;
					btnsource.Visible =true;
					lblSource.Visible=true;
					txttarget.Visible=false;
					btntarget.Visible=false;
					lblTarget.Visible=false;
					lblSpection.Visible = true;
				}
				else//MSDE或sql server类型
				{
					// A SQL restore uses the same source box under a different label; the
					// Access-only note is not changed here.
					lblSource.Text = "源数据库文件：";
					lblSource.Visible=true;
					txtsource.Visible =true;
					btnsource.Visible =true;
					txttarget.Visible=false;
					btntarget.Visible=false;
					lblTarget.Visible=false;
				}

		}

		/// <summary>
		/// Next is disabled on the last tab, so this runs only from earlier tabs; for example,
		/// index 0 moves to 1.
		/// </summary>
		private void btnNext_Click(object sender, System.EventArgs e)
		{
			if(DataTab.SelectedIndex<DataTab.TabCount)
				DataTab.SelectedIndex = DataTab.SelectedIndex+1;
		}	


		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The two checks are separate, but the radio buttons keep only one operation checked. Any
		/// exception from the routines is shown as a message instead of escaping the handler, and
		/// the finally block re-enables Start and restores the cursor even after a failure.
		/// </summary>
		private void btnStart_Click(object sender, System.EventArgs e)
		{

			try
			{
				
				btnStart.Enabled = false;	  
				this.Cursor = Cursors.WaitCursor;				
				//数据备份
				if(rdoBack.Checked)
				{
					if (iDBType==0)
						BackupAccess();
					else
						BackupSQL();
					// Reached only when the chosen routine returned without throwing, so the
					// success message never follows a failed step.
					MessageBox.Show("操作成功！");                    
				}
				//数据重写
				if(rdoredo.Checked)
				{										
					if (iDBType==0)
						revertAccess();
					else	
						revertSQL();
					MessageBox.Show("操作成功！");

				}
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message,"系统提示...",MessageBoxButtons.OK, MessageBoxIcon.Information,MessageBoxDefaultButton.Button1,MessageBoxOptions.DefaultDesktopOnly); 
			}
			finally
			{
				btnStart.Enabled = true;	   
				this.Cursor = Cursors.Default;			    
			}
		}

		/// <summary>
		/// The guard keeps the index from going below the first tab.
		/// </summary>
		private void btnP_Click(object sender, System.EventArgs e)
		{
			if(DataTab.SelectedIndex!=0)
				DataTab.SelectedIndex = DataTab.SelectedIndex-1;
		}

		/// <summary>
		/// Prev and Start are disabled to match the first tab's button state, and the target folder
		/// defaults to the root of drive C.
		/// </summary>
		private void FrmMain_Load(object sender, System.EventArgs e)
		{
			this.btnP.Enabled = false;
			this.btnStart.Enabled = false;
			DataTab.SelectedIndex=0;
			this.txttarget.Text =@"c:\";

			AppDomain app = AppDomain.CurrentDomain ;

			// The host must have stored "stub" and "svrInstanceID" in the current AppDomain's data
			// before this form loads. If the stub is absent, GetData returns null and the
			// getDBInfo call below throws.
			IPlatformClient stub = ( IPlatformClient ) app.GetData( "stub" ) ;  
			string svrInstanceID = ( string ) app.GetData( "svrInstanceID" ) ;
			IDBInfo dbinfo = ((IPlatform)stub).getDBInfo(svrInstanceID);
			iDBType= 0; //数据库类型
			// Only the SQL client provider switches the form to SQL mode; any other provider is
			// handled as an Access file.
			if(dbinfo.getDBMSProvider() == dbinfo.DBMSPROVIDER_SQLCLIENT)
			{
				iDBType=1;
				strDBName = dbinfo.getDataSource();
				ServerInfo = dbinfo.getDBMSIP();
				UserInfo = dbinfo.getDBUser();
				PassInfo = dbinfo.getDBPassword();
			}

		}

		/// <summary>
		/// In Access mode the dialog offers only .mdb files; in SQL mode it also offers all files.
		/// </summary>
		private void btnsource_Click(object sender, System.EventArgs e)
		{
			//选择数据路径
			if(iDBType==0)
				openFileDialog1.Filter = "Microsoft Access 数据库 |*.mdb";
			else
				openFileDialog1.Filter = "Microsoft Access 数据库 |*.mdb|所有文件 (*.*)|*.*";

			// Seeding the dialog with the current text makes it start at the previous choice.
			openFileDialog1.FileName = this.txtsource.Text;
			if(System.Windows.Forms.DialogResult.OK == openFileDialog1.ShowDialog())
				txtsource.Text = openFileDialog1.FileName;				
		}

		private void btntarget_Click(object sender, System.EventArgs e)
		{
			// The folder dialog opens at whatever path is currently typed, initially the drive
			// root set on load.
			folderBrowserDialog1.SelectedPath = this.txttarget.Text;
			if(folderBrowserDialog1.ShowDialog() == DialogResult.OK)			
				txttarget.Text = folderBrowserDialog1.SelectedPath;
		}
		//数据库操作类
		#region//数据库操作类

		private OleDbConnection conopen()
		{
			// Opens a new OleDbConnection using the connection string of a connection taken from
			// the provider factory, and returns it already open. Each caller closes it in its own
			// finally block.
			try
			{
				OleDbConnection connection= new OleDbConnection(DataProviderFactory.createInstance().getNewConnection().ConnectionString);
				connection.Open();
				return connection;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Imports a script file in one transaction. It reads the whole file, splits it on ';',
		/// empties four tables and then runs each non-blank piece. A failure anywhere rolls back
		/// the deletes as well as the inserts.
		/// </summary>
		private void DataInput()
		{
			FileInfo DataFile = new System.IO.FileInfo(this.txtsource.Text);
			if(!DataFile.Exists)
			{
				this.txtsource.Focus();
				throw new Exception("指定的数据源文件不存在！");
			}
			// The form grows by 48 pixels to reveal label1 and pBar1, and the outer finally block
			// shrinks it by the same amount, so each grow is paired with one shrink.
			this.Size = new System.Drawing.Size(510,this.Size.Height+48);			
			this.Cursor = Cursors.WaitCursor;	
			this.label1.Text ="  正在进行数据库的数据导入，这可能需要几分钟的时间，请稍候...";
			this.label1.Visible = true;
			this.label1.Refresh();
			this.pBar1.Visible=true;	
			Step("",20);
						
			OleDbConnection dbConn;
			string errsql="";
			StreamReader myStreamReader=null;
			OleDbTransaction trans;
			OleDbCommand dbcmd;
			try
			{
				dbConn = this.conopen();
				trans = dbConn.BeginTransaction();
				dbcmd = dbConn.CreateCommand();
				dbcmd.Transaction = trans;

				datacount=0;		
				//使用Try来来执行
				try{
					myStreamReader = new StreamReader(this.txtsource.Text); 
					string strData = myStreamReader.ReadToEnd();				
					// Splitting on ';' works because both WriteSql_ writers replace ';' inside
					// text values with the full-width '；', so a value cannot cut a statement in
					// two.
					string[] sqlString = strData.Split(';'); 

					// String.Split always returns at least one element, so the four deletes run
					// even when the file is empty.
					if(sqlString.Length>0)
					{
						dbcmd.CommandText = "delete from device"; 
						dbcmd.ExecuteNonQuery();
						
						dbcmd.CommandText = "delete from room"; 
						dbcmd.ExecuteNonQuery();

						dbcmd.CommandText = "delete from T_Base_B2BiInfo"; 
						dbcmd.ExecuteNonQuery();

						dbcmd.CommandText = "delete from T_Base_SysPara"; 
						dbcmd.ExecuteNonQuery();

						for(int i=0;i<sqlString.Length ; i++)
						{
							if(sqlString[i]==null||sqlString[i].Trim()=="")continue;
							// errsql keeps the statement being attempted, so the wrapped error
							// message names the exact statement that failed.
							errsql = sqlString[i];
							dbcmd.CommandText = sqlString[i]; 
							dbcmd.ExecuteNonQuery();
							datacount++;
							// Integer percentage of pieces processed; for example, piece 5 of 10
							// gives 5*100/10 = 50.
							Step("",i*100/sqlString.Length);
						}			
					}
															
					trans.Commit();
				}
				catch(Exception exp)
				{				
					// Rolling back here undoes the four deletes too, so a failed import leaves the
					// tables as they were.
					trans.Rollback();
					throw exp;
				}
				finally
				{
					dbConn.Close();	
					// If the StreamReader constructor threw, myStreamReader is still null here.
					if(myStreamReader!=null)
						myStreamReader.Close();
					myStreamReader = null;
				}
			}
			catch(Exception ex)
			{				
				// The message carries both the provider's error text and the last statement
				// attempted.
				throw new Exception(string.Format("导入数据失败，错误{0}",ex.Message+"\r\n详细出错语句："+errsql));	
			}
			finally
			{
				Step("",100);
				DataFile = null;
				this.Size = new System.Drawing.Size(510,this.Size.Height-48);
				this.label1.Visible = false;
				this.pBar1.Visible=false;		
				this.Cursor = Cursors.Default;
			}


		}

		/// <summary>
		/// Makes sure the file named in txtsource exists by creating an empty one if needed, then
		/// checks again; DataOutput requires that file to exist before it writes.
		/// </summary>
		private void Chech()
		{
			FileInfo DataFile;
			try
			{
				DataFile = new System.IO.FileInfo(this.txtsource.Text);
				if(!DataFile.Exists)
				{
					// Create returns an open stream, closed at once so the new empty file is not
					// left locked by this process.
					DataFile.Create().Close();
					DataFile = null;
				}

				// A fresh FileInfo is used because FileInfo caches its Exists state, and the old
				// instance would still report the file as missing.
				DataFile = new System.IO.FileInfo(this.txtsource.Text);
				if(!DataFile.Exists)
				{
					this.txtsource.Focus();
					throw new Exception("指定的数据源文件不存在！");
				}

			}
			catch(Exception ex)
			{
				throw ex;
			}

			finally
			{
				DataFile=null;
			}

		}

		/// <summary>
		/// Exports the tables listed in OutputData.txt to the file in txtsource as one INSERT
		/// statement per row. It uses the SQL Server or Access writer according to iDBType.
		/// </summary>
		private void DataOutput()
		{
			FileInfo DataFile = new System.IO.FileInfo(this.txtsource.Text);
			// The output file must already exist, even though it is then overwritten.
			if(!DataFile.Exists)
			{
				this.txtsource.Focus();
				throw new Exception("指定的数据源文件不存在！");
			}			 
			this.Size = new System.Drawing.Size(510,this.Size.Height+48);			
			this.Cursor = Cursors.WaitCursor;	
			this.label1.Text ="  正在进行数据库的数据导出，这可能需要几分钟的时间，请稍候...";
			this.label1.Visible = true;
			this.label1.Refresh();
			this.pBar1.Visible=true;		
			
			string strData="";
			OleDbConnection dbConn;
			StreamWriter myStreamWriter = null;
			StreamReader myStreamReader = null;
				
			try
			{
				dbConn = this.conopen();
				//使用Try来来执行
				try
				{
					// append is false, so any earlier contents are replaced, and the file is
					// written as UTF-8.
					myStreamWriter = new StreamWriter(this.txtsource.Text,false,System.Text.Encoding.UTF8);
					// The table list is a semicolon-separated list of names in the application
					// base directory; blank entries, such as one after a trailing ';', are
					// skipped.
					myStreamReader = new StreamReader(ORMapping.Utils.AppConfigurationSettings.BaseDirectory  + "\\OutputData.txt");
					strData = myStreamReader.ReadToEnd();
					datacount=0;
                    string[] tableNames = strData.Split(';');	
					if(this.iDBType == 1)//SQL类型
					{
						if(tableNames.Length>0)
						{
							for(int i=0;i<tableNames.Length ; i++)
							{
								if(tableNames[i]==null||tableNames[i].Trim()=="")continue;			
								this.WriteSql_SqlServer(tableNames[i],dbConn,myStreamWriter);	
								// Progress counts tables, not rows; with 4 names, the third table
								// (i=2) reports 50.
								Step("",i*100/tableNames.Length);
							}
						}
					}
					if(this.iDBType == 0)//ACCESS类型 存储为SQL文本
					{
						if(tableNames.Length>0)
						{
							for(int i=0;i<tableNames.Length; i++)
							{
								if(tableNames[i]==null||tableNames[i].Trim()=="")continue;										
								WriteSql_Access(tableNames[i],dbConn,myStreamWriter);	
								Step("",i*100/tableNames.Length);
							}
						}
					}
				}
				catch(Exception exp)
				{
					throw exp;
				}
				finally
				{
					dbConn.Close();
					if(myStreamWriter!=null)
						myStreamWriter.Close();	
					myStreamWriter = null;
					if(myStreamReader!=null)
						myStreamReader.Close();
					myStreamReader = null;
					Step("",100);
				}				

			}
			catch(Exception ex)
			{				
				throw new Exception(string.Format("导出数据失败，错误{0}",ex.Message));	
			}
			finally
			{
				Step("",100);
				DataFile = null;
				this.Size = new System.Drawing.Size(510,this.Size.Height-48);				
				this.label1.Visible = false;
				this.pBar1.Visible=false;
				this.Cursor = Cursors.Default;

			}
					
		}


		/// <summary>
		/// Loads the whole table into a DataSet, then writes one line per row in the form "insert
		/// into T([a],[b]) values(...);". A room table with columns id and name and a row 3, A'B
		/// gives insert into room([id],[name]) values(3,'A''B');.
		/// </summary>
		private void WriteSql_SqlServer(string TableName,OleDbConnection Conn,StreamWriter swt)
		{
			string errsql ="";
			try{
				System.Data.DataSet myDataSet = new System.Data.DataSet();
				OleDbDataAdapter myadapter = new OleDbDataAdapter();
				string ioSql="select * from "+TableName;
				string header="";
				string content="";
				string finalSQLString="";					
				myadapter.SelectCommand = new OleDbCommand(ioSql,Conn);
				myadapter.Fill(myDataSet);
					   
				//得到conSql第一部分:insert into Table(),去掉第一部分:最不要的会多/的符号
				header = "insert into "+TableName+"(";
				for( int i=0;i<myDataSet.Tables[0].Columns.Count;i++)
					header = header+"["+myDataSet.Tables[0].Columns[i].ColumnName+"],";
				// Drops the trailing comma left by the column loop, so "[id],[name]," becomes
				// "[id],[name]".
				header = header.Substring(0,header.Length-1);
				header+=") values(";

				//仅读取数据并存储
				for(int j=0;j<myDataSet.Tables[0].Rows.Count;j++)
				{
					content = "";
					// errsql is cleared per row, so an error while building a row reports the
					// previous statement as empty.
					errsql="";		

					for(int k=0;k<myDataSet.Tables[0].Columns.Count;k++)
					{						
						string dataType = myDataSet.Tables[0].Columns[k].DataType.ToString();
						switch(dataType)
						{
							// In this writer both DBNull and empty strings become ''. Text is
							// trimmed, apostrophes are doubled and ';' becomes '；' so DataInput's
							// split stays intact.
							case "System.String":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "'',";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += "'"+myDataSet.Tables[0].Rows[j][k].ToString().Trim().Replace("'","''").Replace(";","；")+"',";
								break;
							case "System.Int32":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += myDataSet.Tables[0].Rows[j][k].ToString()+",";
								break;
							case "System.Int64":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += myDataSet.Tables[0].Rows[j][k].ToString()+",";
								break;
							// The invariant culture always uses '.' as the decimal separator, so
							// 1.5 is written as 1.5 even under a culture that would print 1,5.
							case "System.Decimal":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += Convert.ToString(myDataSet.Tables[0].Rows[j][k],System.Globalization.CultureInfo.InvariantCulture)+",";
								break;
							case "System.Double":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += Convert.ToString(myDataSet.Tables[0].Rows[j][k],System.Globalization.CultureInfo.InvariantCulture)+",";
								break;
							// Dates use a fixed yyyy-MM-dd HH:mm:ss pattern in the invariant
							// culture, independent of the machine's locale.
							case "System.DateTime":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content +="'"+((DateTime)myDataSet.Tables[0].Rows[j][k]).ToString("yyyy-MM-dd HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture)+"',";
								break;							
							case "System.Boolean":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content +="null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
								{							
									// Upper-casing lets "True" and "TRUE" both match; the value is
									// written as the number 1, and every other value as 0.
									string boolText = myDataSet.Tables[0].Rows[j][k].ToString().ToUpper();//Access中的Boolen型的"True"或"False"//"TRUE"
									if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
										content +="null,";
									else
									{
										if(myDataSet.Tables[0].Rows[j][k].Equals(""))
											content += "'',";
										int i;										
										if(boolText.Equals("TRUE"))
											i=1;
										else
											i=0;
										content += i+",";
									}
								}
								break;
							// Other types are written unquoted from ToString, with apostrophes
							// turned into commas and ';' into '；'.
							default:
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content +=myDataSet.Tables[0].Rows[j][k].ToString().Replace("'",",").Replace(";","；")+",";
								break;
						}
					}
																
					// Replaces the last comma with the closing ");" that completes the statement.
					content = content.Substring(0,content.Length-1);
					content += ");";

					finalSQLString = header+content;
					errsql = finalSQLString;
					swt.WriteLine(finalSQLString);		
					datacount++;			
				}
			}
			catch(Exception ex)
			{
				throw new Exception("错误:"+ex.Message+"\r\n详细出错语句："+errsql);
			}
		}

		/// <summary>
		/// Writes the same row-per-line INSERT format as WriteSql_SqlServer, with two differences:
		/// DBNull strings become null, and booleans are written as their ToString text rather than
		/// 1 or 0.
		/// </summary>
		private void WriteSql_Access(string TableName,OleDbConnection Conn,StreamWriter swt)
		{
			string errsql="";
			try{
				System.Data.DataSet myDataSet = new System.Data.DataSet();
				OleDbDataAdapter myadapter = new OleDbDataAdapter();
				string ioSql="select * from "+TableName;
				string header="";
				string content="";
				string finalSQLString="";
					   
				myadapter.SelectCommand = new OleDbCommand(ioSql,Conn);
				myadapter.Fill(myDataSet);
					   
				//得到conSql第一部分:insert into Table(),去掉第一部分:最不要的会多/的符号
				header = "insert into "+TableName+"(";
				for( int i=0;i<myDataSet.Tables[0].Columns.Count;i++)
					header = header+"["+myDataSet.Tables[0].Columns[i].ColumnName+"],";
				header = header.Substring(0,header.Length-1);
				header+=") values(";

				for(int j=0;j<myDataSet.Tables[0].Rows.Count;j++)
				{
					errsql = "";
					content = "";
				 
					for(int k=0;k<myDataSet.Tables[0].Columns.Count;k++)
					{			
   									
						string dataType = myDataSet.Tables[0].Columns[k].DataType.ToString();
						switch(dataType)
						{
							// Unlike the SQL Server writer, a DBNull string is written as null
							// here and only an empty string becomes ''.
							case "System.String":
                                if (myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
                                else if (myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
                                    content += "'" + myDataSet.Tables[0].Rows[j][k].ToString().Trim().Replace("'", "''").Replace(";", "；") + "',";
								break;
							case "System.Int32":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += myDataSet.Tables[0].Rows[j][k].ToString()+",";
								break;
							case "System.Int64":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += myDataSet.Tables[0].Rows[j][k].ToString()+",";
								break;
							case "System.Decimal":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += Convert.ToString(myDataSet.Tables[0].Rows[j][k],System.Globalization.CultureInfo.InvariantCulture)+",";
								break;
							case "System.Double":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content += Convert.ToString(myDataSet.Tables[0].Rows[j][k],System.Globalization.CultureInfo.InvariantCulture)+",";
								break;
							case "System.DateTime":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content +="'"+((DateTime)myDataSet.Tables[0].Rows[j][k]).ToString("yyyy-MM-dd HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture)+"',";
								break;							
							// The boolean is written unquoted as its ToString form, True or False,
							// not converted to 1 or 0.
							case "System.Boolean":
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content +="null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content +=myDataSet.Tables[0].Rows[j][k].ToString()+",";
								break;
							default:
								if(myDataSet.Tables[0].Rows[j][k].Equals(System.DBNull.Value))
									content += "null,";
								else if(myDataSet.Tables[0].Rows[j][k].Equals(""))
									content += "'',";
								else
									content +=myDataSet.Tables[0].Rows[j][k].ToString().Replace("'",",").Replace(";","；")+",";
								break;
						}
					}
																
					content = content.Substring(0,content.Length-1);
					content += ");";

					finalSQLString = header+content;
					errsql = finalSQLString;
					swt.WriteLine(finalSQLString);		
					datacount++;	
									
				}
			}
			catch(Exception ex)
			{
				throw new Exception("错误:"+ex.Message+"\r\n详细出错语句："+errsql);
			}
		}	

		/// <summary>
		/// Copies the live .mdb from a fixed subfolder of the startup folder's parent into the
		/// chosen folder, overwriting any existing copy. For example, a startup folder of
		/// C:\App\bin gives a parent of C:\App, and the source is looked up under that.
		/// </summary>
		private void BackupAccess()
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(Application.StartupPath);
			string fulldirString = directoryInfo.Parent.FullName;
		
            string srcFileName = string.Format(@"{0}\iCSP_SM\_DataBase\telnoto\iQS\telnoto_iQS.mdb", fulldirString);
			System.IO.FileInfo srcFile = new System.IO.FileInfo(srcFileName);
			if(!srcFile.Exists)
				throw new Exception("指定的ACCESS数据库文件不存在！");

			// A missing target folder is created, then checked again through a new DirectoryInfo,
			// because the old instance keeps its cached Exists value.
			DirectoryInfo BackupDir = new DirectoryInfo(this.txttarget.Text);
			if(!BackupDir.Exists)
				System.IO.Directory.CreateDirectory(this.txttarget.Text);
			
			BackupDir = new DirectoryInfo(this.txttarget.Text);
			if(!BackupDir.Exists)
			{
				this.txttarget.Focus();
				throw new Exception("指定的目标路径不存在！");
			}
		
			// This routine widens the form to 392 pixels, where the data routines use 510; both
			// add and later remove 48 pixels of height.
			this.Size = new System.Drawing.Size(392,this.Size.Height+48);			
			this.Cursor = Cursors.WaitCursor;	
			this.label1.Text ="  正在进行数据库的数据备份，这可能需要几分钟的时间，请稍候...";
			this.label1.Visible = true;
			this.label1.Refresh();
			this.pBar1.Visible=true;			
			this.Step("",20);
			

			try
			{
				//开始备份数据库
				this.Step("",60);
				string lastChar;
				// A trailing separator is added only when missing, so "D:\bak" and "D:\bak\" both
				// give "D:\bak\" before the file name.
				lastChar = this.txttarget.Text.Substring(this.txttarget.Text.Length-1,1);
				string desFileName = this.txttarget.Text;
				if(lastChar != @"\" && lastChar != "/")
					desFileName = this.txttarget.Text+@"\";
				
				// overwrite is true, so an earlier backup with the same name is replaced.
				srcFile.CopyTo(desFileName+srcFile.Name,true);

				this.Step("",90);
				
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("备份ACCESS数据库失败，请确认其他程序退出，错误{0}",ex.Message));				
			}	
			finally
			{
				this.Step("",100);
				this.Size = new System.Drawing.Size(392,this.Size.Height-48);				
				this.label1.Visible = false;
				this.pBar1.Visible=false;				
				this.Cursor = Cursors.Default;	
			}


		}

		private void revertAccess()
		{
			
			//源MDB数据库文件
			System.IO.FileInfo srcFile = new System.IO.FileInfo(this.txtsource.Text);
			// The chosen file must exist before the form is resized, so this early error leaves
			// the layout untouched.
			if(!srcFile.Exists)
			{
				this.txtsource.Focus();
				throw new Exception("指定的ACCESS数据库不存在！");
			}
		
			//目标文件设置
			this.Size = new System.Drawing.Size(392,this.Size.Height+48);			
			this.Cursor = Cursors.WaitCursor;	
			this.label1.Text ="  正在进行数据库的数据还原，这可能需要几分钟的时间，请稍候...";
			this.label1.Visible = true;
			this.label1.Refresh();
			this.pBar1.Visible=true;
			
			try
			{
				this.Step("",40);

				DirectoryInfo directoryInfo = new DirectoryInfo(Application.StartupPath);
				string fulldirString = directoryInfo.Parent.FullName;
				// Restore writes into the same folder BackupAccess reads from, and CopyTo keeps
				// the chosen file's own name, so only a file named telnoto_iQS.mdb replaces the
				// live database, as the on-screen note says; any other name lands beside it.
				string fileDir = fulldirString + @"\iCSP_SM\_DataBase\telnoto\iQS\";
				
				//复制MDB数据库
				srcFile.CopyTo(fileDir+srcFile.Name,true);
				// Reached only after the copy succeeded; the finally block still sets 100 and
				// restores the layout on failure.
				this.Step("",90);
			}
			catch(Exception ex)
			{				
				throw new Exception(string.Format("还原ACCESS数据库失败，请确认其他程序退出,错误{0}",ex.Message));	
			}
			finally
			{
				this.Step("",100);
				this.Size = new System.Drawing.Size(392,this.Size.Height-48);
				this.label1.Visible = false;
				this.pBar1.Visible=false;				
				this.Cursor = Cursors.Default;          
			}

		}

		/// <summary>
		/// The message argument is ignored. percent must stay within the bar's 0 to 100 range,
		/// because ProgressBar throws ArgumentOutOfRangeException for values outside it.
		/// </summary>
		private void Step(string message,int percent)
		{
			this.pBar1.Value = percent;
		}

		/// <summary>
		/// Returns an open reader over an embedded script: DBType 1 selects the resource commented
		/// as Access, and any other value the MSDE one. The caller must close the reader.
		/// </summary>
		private StreamReader ReadResource(int DBType)
		{
			StreamReader tr = null;
			try
			{
				Assembly assembly=Assembly.GetExecutingAssembly();
				System.IO.Stream stream =null;
				if(DBType==1)//Access
					stream = assembly.GetManifestResourceStream("iQSDataTool.es_Access20050624.sql");          
				else//MSDE
					stream = assembly.GetManifestResourceStream("iQSDataTool.es_MSDE20050624.sql");
					   
				// If the resource name is not found, the stream is null, the StreamReader
				// constructor throws, and the catch wraps that error with its full details.
				tr = new StreamReader(stream);
			}
			catch (Exception ex)
			{
				throw new Exception ("读取升级脚本文件失败：\n" + ex.ToString ()) ;
			}
			return tr ;
		}	
		#endregion//数据库操作类

		/// <summary>
		/// Only the warning label changes here; the path controls are rearranged when the tab index
		/// changes.
		/// </summary>
		private void rdoBack_Click(object sender, System.EventArgs e)
		{
			if(this.rdoBack.Checked)
				label2.Text = "注意：请在服务器上进行备份操作，否则会出错！";
		}

		/// <summary>
		/// Switches the server-side warning to mention restore; the layout for restore is chosen
		/// later, when the user moves to the path tab.
		/// </summary>
		private void rdoredo_Click(object sender, System.EventArgs e)
		{
			if(this.rdoredo.Checked)
				label2.Text = "注意：请在服务器上进行还原操作，否则会出错！";
		}

		private void rdoInput_Click(object sender, System.EventArgs e)
		{
		}

		private void rdoOutput_Click(object sender, System.EventArgs e)
		{
		}


	}
}
