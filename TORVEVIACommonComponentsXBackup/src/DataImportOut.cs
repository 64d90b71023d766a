/*
 * Runs a two-step wizard that copies a database's data out to a text file of INSERT statements, or
 * runs such a file back into the database. The first tab chooses import or export and the second
 * tab chooses the file; btnStart_Click then calls DataInput or DataOutput, and both get an open
 * OLE DB connection from conopen. For export, DataOutput reads a semicolon-separated table list
 * from OutputData.txt, and for each table WriteSql_SqlServer or WriteSql_Access writes one INSERT
 * line per row. For import, DataInput splits the file on ';' and runs every statement inside one
 * transaction. The fields datacount and totalcount are filled by these methods and read by
 * btnStart_Click for its summary message.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text;

namespace TORVEVIA.CommonComponents.XBackup
{
	public class DataImportOut:System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl DataTab;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.RadioButton rdoOutput;
		private System.Windows.Forms.RadioButton rdoInput;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.Button btnP;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Label lblsource;
		private System.Windows.Forms.TextBox txtsource;
		private System.Windows.Forms.Button btnsource;
		private System.Windows.Forms.ProgressBar pBar1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// DataOutput only writes tables when this is 0 or 1; with any other value it finishes
		/// without error and exports nothing.
		/// </summary>
		private int iDBType = 0;//类型: 0 为Access 数据库,1 为SqlServer数据库

		/// <summary>
		/// On export this counts rows written across all tables; on import it counts statements
		/// that ran without error. Each run sets it back to zero before counting.
		/// </summary>
		private long datacount=0;
		/// <summary>
		/// Only DataInput sets this, counting non-blank statements, so it is meaningful only for
		/// the import summary.
		/// </summary>
		private long totalcount=0;
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DataImportOut()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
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

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.DataTab = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.rdoOutput = new System.Windows.Forms.RadioButton();
			this.rdoInput = new System.Windows.Forms.RadioButton();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.btnsource = new System.Windows.Forms.Button();
			this.txtsource = new System.Windows.Forms.TextBox();
			this.lblsource = new System.Windows.Forms.Label();
			this.btnP = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnStart = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.pBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.label2 = new System.Windows.Forms.Label();
			this.DataTab.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// DataTab
			// 
			this.DataTab.Controls.Add(this.tabPage1);
			this.DataTab.Controls.Add(this.tabPage3);
			this.DataTab.Location = new System.Drawing.Point(8, 8);
			this.DataTab.Name = "DataTab";
			this.DataTab.SelectedIndex = 0;
			this.DataTab.Size = new System.Drawing.Size(368, 192);
			this.DataTab.TabIndex = 4;
			this.DataTab.SelectedIndexChanged += new System.EventHandler(this.DataTab_SelectedIndexChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.label2);
			this.tabPage1.Controls.Add(this.rdoOutput);
			this.tabPage1.Controls.Add(this.rdoInput);
			this.tabPage1.Location = new System.Drawing.Point(4, 21);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(360, 167);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "选择操作类型";
			// 
			// rdoOutput
			// 
			this.rdoOutput.Location = new System.Drawing.Point(128, 32);
			this.rdoOutput.Name = "rdoOutput";
			this.rdoOutput.Size = new System.Drawing.Size(72, 32);
			this.rdoOutput.TabIndex = 3;
			this.rdoOutput.Text = "导出数据";
			// 
			// rdoInput
			// 
			this.rdoInput.Checked = true;
			this.rdoInput.Location = new System.Drawing.Point(16, 32);
			this.rdoInput.Name = "rdoInput";
			this.rdoInput.Size = new System.Drawing.Size(72, 32);
			this.rdoInput.TabIndex = 2;
			this.rdoInput.TabStop = true;
			this.rdoInput.Text = "导入数据";
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.btnsource);
			this.tabPage3.Controls.Add(this.txtsource);
			this.tabPage3.Controls.Add(this.lblsource);
			this.tabPage3.Location = new System.Drawing.Point(4, 21);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(360, 167);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "选择路径";
			this.tabPage3.Visible = false;
			// 
			// btnsource
			// 
			this.btnsource.Location = new System.Drawing.Point(320, 24);
			this.btnsource.Name = "btnsource";
			this.btnsource.Size = new System.Drawing.Size(32, 21);
			this.btnsource.TabIndex = 3;
			this.btnsource.Text = "...";
			this.btnsource.Click += new System.EventHandler(this.btnsource_Click);
			// 
			// txtsource
			// 
			this.txtsource.Location = new System.Drawing.Point(88, 24);
			this.txtsource.Name = "txtsource";
			this.txtsource.Size = new System.Drawing.Size(232, 21);
			this.txtsource.TabIndex = 2;
			this.txtsource.Text = "";
			// 
			// lblsource
			// 
			this.lblsource.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top|System.Windows.Forms.AnchorStyles.Right)));
			this.lblsource.AutoSize = true;
			this.lblsource.Location = new System.Drawing.Point(8, 24);
			this.lblsource.Name = "lblsource";
			this.lblsource.Size = new System.Drawing.Size(79, 17);
			this.lblsource.TabIndex = 1;
			this.lblsource.Text = "数据源文件：";
			// 
			// btnP
			// 
			this.btnP.Location = new System.Drawing.Point(16, 216);
			this.btnP.Name = "btnP";
			this.btnP.Size = new System.Drawing.Size(72, 24);
			this.btnP.TabIndex = 6;
			this.btnP.Text = "上一步(&P)";
			this.btnP.Click += new System.EventHandler(this.btnP_Click);
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(101, 216);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(72, 24);
			this.btnNext.TabIndex = 7;
			this.btnNext.Text = "下一步(&N)";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point(186, 216);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(72, 24);
			this.btnStart.TabIndex = 8;
			this.btnStart.Text = "开始(&S)";
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(271, 216);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 24);
			this.btnClose.TabIndex = 9;
			this.btnClose.Text = "关闭(&C)";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// pBar1
			// 
			this.pBar1.Location = new System.Drawing.Point(8, 272);
			this.pBar1.Name = "pBar1";
			this.pBar1.Size = new System.Drawing.Size(488, 23);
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
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(16, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(312, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "  导入/导出基础数据";

			// 
			// DataImportOut
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(376, 266);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnStart);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnP);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pBar1);
			this.Controls.Add(this.DataTab);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "DataImportOut";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "数据导入与导出";
			this.DataTab.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Next Button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnNext_Click(object sender, System.EventArgs e)
		{
			// Changing the index raises DataTab_SelectedIndexChanged, which decides which
			// navigation buttons are enabled for the new tab.
			if(this.DataTab.SelectedIndex<this.DataTab.TabCount)
				this.DataTab.SelectedIndex++;
		}

		/// <summary>
		/// DataTab Switch
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DataTab_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// This runs only when the index changes, so until the first tab switch all four
			// buttons keep their designer default of enabled.
			if(this.DataTab.SelectedIndex==0)
				this.btnP.Enabled=false;
			else
				this.btnP.Enabled=true;

			// Start is enabled only on the last tab, so a run normally begins after the path tab
			// has been shown.
			if(this.DataTab.SelectedIndex==(this.DataTab.TabCount-1))
			{
				this.btnNext.Enabled=false;
				this.btnStart.Enabled=true;
			}
			else
			{
				this.btnStart.Enabled=false;
				this.btnNext.Enabled=true;
			}
		}

		private void btnsource_Click(object sender, System.EventArgs e)
		{
			// Seeding the dialog with the current text lets a reopened dialog start from the
			// previous choice.
			this.openFileDialog1.FileName=this.txtsource.Text;
			
			if (this.rdoInput.Checked)
			{
				// An import needs an existing backup file, so an open-file dialog limited to .qbf
				// files is used.
				this.openFileDialog1.Filter="iQS 备份文件(*.qbf) |*.qbf";

				if (this.openFileDialog1.ShowDialog()==DialogResult.OK)
					this.txtsource.Text=this.openFileDialog1.FileName;
			}

			if (this.rdoOutput.Checked)
			{
				// The text is reset to c:\ before the browser opens, so a cancelled dialog leaves
				// c:\ in the box, and DataOutput then rejects it because it lacks the .qbf ending.
				this.txtsource.Text = @"c:\";
				this.folderBrowserDialog1.SelectedPath = this.txtsource.Text;

				if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
				{
					// The yyMMddHHmmss format gives a 12-digit name, two digits each for year,
					// month, day, hour, minute and second.
					string sFileName = System.DateTime.Now.ToString("yyMMddHHmmss");
					// A drive root such as c:\ already ends in a backslash, so none is added and
					// the path does not get a doubled separator.
					if (this.folderBrowserDialog1.SelectedPath.EndsWith(@"\"))
						this.txtsource.Text = this.folderBrowserDialog1.SelectedPath + sFileName + ".qbf";
					else
						this.txtsource.Text = this.folderBrowserDialog1.SelectedPath + @"\" + sFileName + ".qbf";
				}
			}
		}
		/// <summary>
		/// Throws before any UI change if the file is missing. Otherwise it grows the form by 48
		/// pixels to show label1 and pBar1, and the outer finally undoes this on every exit path.
		/// </summary>
		private void DataInput()
		{
			FileInfo f = new FileInfo(this.txtsource.Text);
			if(!f.Exists)
			{
				this.txtsource.Focus();
				throw new Exception("指定的数据源文件不存在！");
			}

			this.Size=new Size(384,this.Size.Height+48);
			this.Cursor = Cursors.WaitCursor;
			this.label1.Text="  正在进行数据库的数据导入，这可能需要几分钟的时间，请稍候...";
			this.label1.Visible=true;
			this.label1.Refresh();
			this.pBar1.Visible=true;
			Step("",20);

			string str="";
			try
			{
				// One connection and one transaction cover every statement in the file, and the
				// inner finally closes the connection.
				OleDbConnection cn = conopen();
				OleDbTransaction ot = cn.BeginTransaction();
				OleDbCommand cm = cn.CreateCommand();
				cm.Transaction=ot;

				StreamReader streamReader = null;

				datacount = 0;

				try
				{
					streamReader = new StreamReader(this.txtsource.Text);
					// Export writers replace ';' inside string values with a full-width '；', so
					// splitting on ';' yields one statement per exported row.
					string[] Sql = streamReader.ReadToEnd().Split(';');
					
					if (Sql.Length>0)
					{
						totalcount = 0;
						for (int i=0;i<Sql.Length;i++)
						{
							//防止空指针
							if (Sql[i]==null||Sql[i].Trim().Equals(""))
							{
                                continue; 
                            }
							//保存出错语句
                            str = Sql[i];
                            totalcount++;	//只计非空语句
                            cm.CommandText = Sql[i];
                            // A failing statement is swallowed. It still counts in totalcount but
                            // not in datacount, and btnStart_Click reports the difference as rows
                            // not imported.
                            try
                            {
                                cm.ExecuteNonQuery();
                                datacount++;
                            }
                            catch
                            {
                            }
							// Progress uses the index over all pieces, including blank ones. For
							// example, with 3 pieces, i=2 gives 66. The bar reaches 100 only in
							// the outer finally.
							Step("",(int)(((double)i/Sql.Length) * 100));
						}
					}
					// Commit is reached even when every statement failed, because those errors are
					// caught inside the loop. Only a file read error or a failure in Commit itself
					// leads to Rollback.
					ot.Commit();
				}
				catch (Exception en)
				{
					// The rethrow reaches the outer catch, which wraps the message together with
					// the last statement tried.
					ot.Rollback();
					throw en;
				}
				finally
				{
					cn.Close();
					if (streamReader != null)
						streamReader.Close();	
					streamReader = null;
				}
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("导入数据失败，错误{0}",e.Message+"\r\n详细出错语句："+str));
			}
			finally
			{
				Step("",100);
				f=null;
				this.Size=new Size(384,this.Size.Height-48);
				this.label1.Visible=false;
				this.pBar1.Visible=false;
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// True only for text longer than 4 characters ending in lowercase ".qbf". The check is
		/// case-sensitive, so "A.QBF" fails, and ".qbf" alone (length 4) also fails.
		/// </summary>
		private bool IsQBF(string text)
		{
			bool ret = false;
			if (text.Length>4 && text.Substring(text.Length-4,4).Equals(".qbf")) 
				ret = true;

			return ret;
		}
		/// <summary>
		/// Requires a .qbf path. It creates the file empty if it is missing, then overwrites it
		/// with one INSERT line per row of each listed table.
		/// </summary>
		private void DataOutput()
		{
			if (!IsQBF(this.txtsource.Text.Trim()))
			{
				this.txtsource.Focus();
				throw new Exception("指定的数据源文件错误！");
			}

			FileInfo f = new FileInfo(this.txtsource.Text);
			if (!f.Exists) 
			{ 
				// The stream is closed at once so the file is not held open, and Refresh is needed
				// because FileInfo caches the Exists state it read earlier.
				FileStream fs = f.Create();
				fs.Close(); 
				f.Refresh(); 
			} 
			if (!f.Exists)
			{
				this.txtsource.Focus();
				throw new Exception("指定的数据源文件不存在！");
			}

			this.Size=new Size(384,this.Size.Height+48);
			this.Cursor = Cursors.WaitCursor;
			this.label1.Text="  正在进行数据库的数据导出，这可能需要几分钟的时间，请稍候...";
			this.label1.Visible=true;
			this.label1.Refresh();
			this.pBar1.Visible=true;

			string str="";
			try
			{
				OleDbConnection cn = conopen();
				StreamWriter streamWriter = null;
				StreamReader streamReader = null;

				try
				{
					// Passing false truncates any existing file, so each export replaces the
					// previous content. The text is written as UTF-8.
					streamWriter = new StreamWriter(this.txtsource.Text, false, System.Text.Encoding.UTF8);

					// Table names come from OutputData.txt in the application base directory,
					// separated by ';'. Blank entries, such as a trailing line break, are skipped
					// below.
					streamReader = new StreamReader(ORMapping.Utils.AppConfigurationSettings.BaseDirectory + "\\OutputData.txt");
					str = streamReader.ReadToEnd();

					// Both writers add one per row, so the final count covers all tables together.
					datacount =0;
					string[] tableNames = str.Split(';');
					if(this.iDBType==1)
					{	
						if (tableNames.Length>0)
						{
							for (int i=0;i<tableNames.Length;i++)
							{
								//防止空指针
								if (tableNames[i]==null||tableNames[i].Trim().Equals(""))
								{
									continue; 
                                                             }
								WriteSql_SqlServer(tableNames[i],cn,streamWriter);	
								// The percent is the table index over the number of list entries,
								// so it stays below 100 inside the loop.
								Step("",(int)(((double)i/tableNames.Length) * 100));
							}
						}
					}
					if(this.iDBType==0)
					{
						if (tableNames.Length>0)
						{
							for (int i=0;i<tableNames.Length;i++)
							{
								//防止空指针
                                if (tableNames[i] == null || tableNames[i].Trim().Equals(""))
								{

									continue; 
                                }

                                WriteSql_Access(tableNames[i], cn, streamWriter); 
                                Step("", (int)(((double)i / tableNames.Length) * 100));
                            }
                        }
                    }
				}
				catch (Exception e)
				{
					// The rethrow reaches the outer catch, which prefixes the export-failed
					// message.
					throw e;					
				}
				finally
				{
					// The connection, writer and reader are closed here whether or not a table
					// failed, so a failed export can leave a partially written file.
					cn.Close();
					if (streamWriter != null)
						streamWriter.Close();
					streamWriter = null;
					if (streamReader != null)
						streamReader.Close();
					streamReader = null;
					Step("",100);
				}
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("导出数据失败，错误{0}",e.Message));
			}
			finally
			{
				Step("",100);
				f=null;
				this.Size=new Size(384,this.Size.Height-48);
				this.label1.Visible=false;
				this.pBar1.Visible=false;
				this.Cursor = Cursors.Default;
			}
		}
		
		/// <summary>
		/// 开始
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnStart_Click(object sender, System.EventArgs e)
		{
			// Start stays disabled while a run is in progress, and the finally enables it again
			// even after an error.
			try
			{
				this.btnStart.Enabled=false;
				this.Cursor = Cursors.WaitCursor;

				if (this.rdoInput.Checked)
				{
					DataInput();
					// totalcount minus datacount is the number of statements whose execution
					// threw, which the message attributes to data already existing.
					MessageBox.Show("共计"+this.totalcount.ToString()+"条数据\r\n成功导入" + this.datacount.ToString()+"条数据！\r\n未成功导入" + (this.totalcount-this.datacount).ToString()+"条数据(数据已存在)", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}
				if (this.rdoOutput.Checked)
				{
					DataOutput();
					MessageBox.Show("成功导出" + this.datacount.ToString()+"条数据！", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}			
			}
			catch (Exception oe)
			{
				// Exceptions from either run arrive here already wrapped with context, and none
				// propagate past this handler.
				MessageBox.Show(oe.Message, "系统提示...", MessageBoxButtons.OK, MessageBoxIcon.Information ,MessageBoxDefaultButton.Button1,MessageBoxOptions.DefaultDesktopOnly);
			}
			finally
			{
				this.btnStart.Enabled=true;
				this.Cursor = Cursors.Default;
			}			
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// message is unused. percent must lie within pBar1's Minimum..Maximum (0 to 100 by
		/// default), or setting Value throws.
		/// </summary>
		private void Step(string message, int percent)
		{
			this.pBar1.Value = percent;
		}	

		/// <summary>
		/// Builds a separate OleDbConnection from the provider's connection string and opens it.
		/// The caller owns it and must close it.
		/// </summary>
		private OleDbConnection  conopen()
		{
            try
            {
                OleDbConnection cn = new OleDbConnection(ORMapping.Accesslayer.DataProvider.DataProviderFactory.createInstance().getNewConnection().ConnectionString);
                cn.Open();

                return cn;
            }
            catch (Exception exp)
            {
                throw exp;
            }
		}
		/// <summary>
		/// 生成sql语句 (SqlServer)
		/// </summary>
		/// <param name="TableName">表名</param>
		private void WriteSql_SqlServer(string TableName, OleDbConnection Conn,StreamWriter swt)
		{
			// AddStr holds the last statement written, for the error text. It is empty if the
			// failure happens before the first row.
			string AddStr="";

			try
			{
				DataSet adods=new DataSet();
				OleDbDataAdapter adapter=new OleDbDataAdapter();
				// The table name is inserted as-is into both the SELECT and the INSERT text.
				string strCommand="select * from "+ TableName;
				adapter.SelectCommand =new OleDbCommand(strCommand,Conn);
				adapter.Fill(adods);

				string strInsert="";
				string strInsert2="";
				string sqlstr="";
				
				// For columns Id and Name this builds "insert into T([Id],[Name]) values(", with
				// the trailing comma trimmed below. This assumes the table has at least one
				// column.
				strInsert="insert into " +TableName+"(";
				for(int i=0;i < adods.Tables[0].Columns.Count;i++)
					strInsert+="["+adods.Tables[0].Columns[i].ColumnName+"],";
				strInsert=strInsert.Substring(0, strInsert.Length -1);
				strInsert=strInsert+ ") values(";
				
				for(int r=0;r<adods.Tables[0].Rows.Count;r++)
				{
					strInsert2="";
					AddStr="";
					for(int i=0;i < adods.Tables[0].Columns.Count;i++)
					{
						// The branch is chosen by the CLR type name of the column, not by the
						// database type.
						switch (adods.Tables[0].Columns[i].DataType.ToString())
						{
							// In this writer a null string becomes '' rather than null. Quotes are
							// doubled and ';' becomes '；', so O'Neil;x is written as 'O''Neil；x'.
							case "System.String":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="'',";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+="'" + adods.Tables[0].Rows[r][i].ToString().Trim().Replace("'", "''").Replace(";", "；") + "',"; 
								break;
							case "System.Int32":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=adods.Tables[0].Rows[r][i].ToString() +","; 
								break;
							case "System.Int64":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=adods.Tables[0].Rows[r][i].ToString() +","; 
								break;
							// The invariant culture keeps the decimal separator a '.' whatever the
							// machine's locale.
							case "System.Decimal":
							case "System.Double":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=Convert.ToString(adods.Tables[0].Rows[r][i], System.Globalization.CultureInfo.InvariantCulture) +","; 
								break;
							// Dates are written as quoted text in yyyy-MM-dd HH:mm:ss form, using
							// the invariant culture.
							case "System.DateTime":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+="'" + ((DateTime)adods.Tables[0].Rows[r][i]).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "',"; 
								break;
							// ToString on a bool gives True or False, so after ToUpper the value
							// is written as 1 for TRUE and 0 for anything else.
							case "System.Boolean":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
								{
									string val = adods.Tables[0].Rows[r][i].ToString().ToUpper();
									if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
										strInsert2 += "null,";
									else
									{
										if(adods.Tables[0].Rows[r][i].Equals(""))
											strInsert2+="'',";
										strInsert2 += (val.Equals("TRUE") ? 1 : 0) + ",";
									}
								} 
								break;
							default:
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=adods.Tables[0].Rows[r][i].ToString().Replace("'", ",").Replace(";", "；") +",";
								break;
						}
					}
					
					// Dropping the last comma and adding ");" makes every line end in ';', the
					// separator DataInput splits on.
					strInsert2=strInsert2.Substring(0, strInsert2.Length -1);
					strInsert2=strInsert2+ ");";
					
					sqlstr=strInsert + strInsert2;
					AddStr = sqlstr;
					swt.WriteLine(sqlstr);

					// Counted once per row written, so a table with no rows adds nothing and
					// writes no lines.
					datacount++;
				}
			}
			catch (Exception e)
			{
				// Wraps the error with the last statement written so far.
				throw new Exception("错误:"+e.Message+"\r\n"+"详细出错语句："+AddStr);
			}
		}
	
		#region  ACCESS
		/// <summary>
		/// Follows the same steps as WriteSql_SqlServer. It differs in that null strings are
		/// written as null, and booleans are written from ToString (True or False) rather than as 1
		/// or 0.
		/// </summary>
		private void WriteSql_Access(string TableName, OleDbConnection Conn,StreamWriter swt)
		{
			string AddStr="";
			try
			{
				DataSet adods=new DataSet();
				OleDbDataAdapter adapter=new OleDbDataAdapter();
				string strCommand="select * from "+ TableName;
				adapter.SelectCommand =new OleDbCommand(strCommand,Conn);
				adapter.Fill(adods);
				
				string strInsert="";
				string strInsert2="";
				string sqlstr="";
				
				strInsert="insert into " +TableName+"(";
				for(int i=0;i < adods.Tables[0].Columns.Count;i++)
					strInsert+="["+adods.Tables[0].Columns[i].ColumnName+"],";
				strInsert=strInsert.Substring(0, strInsert.Length -1);
				strInsert=strInsert+ ") values(";
				
				for(int r=0;r<adods.Tables[0].Rows.Count;r++)
				{
					AddStr="";
					
					strInsert2="";
					
					for(int i=0;i < adods.Tables[0].Columns.Count;i++)
					{
						switch (adods.Tables[0].Columns[i].DataType.ToString())
						{
							case "System.String":
								// Unlike the SQL Server writer, a null string stays null here.
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+="'" + adods.Tables[0].Rows[r][i].ToString().Trim().Replace("'", "''").Replace(";", "；") + "',"; 
								break;
							case "System.Int32":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=adods.Tables[0].Rows[r][i].ToString() +","; 
								break;
							case "System.Int64":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=adods.Tables[0].Rows[r][i].ToString() +","; 
								break;
							case "System.Decimal":
							case "System.Double":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=Convert.ToString(adods.Tables[0].Rows[r][i], System.Globalization.CultureInfo.InvariantCulture) +","; 
								break;
							case "System.DateTime":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+="'" + ((DateTime)adods.Tables[0].Rows[r][i]).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "',"; 
								break;
							// The value goes out unquoted as True or False, taken straight from
							// ToString.
							case "System.Boolean":
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=adods.Tables[0].Rows[r][i].ToString() +","; 
								break;
							default:
								if(adods.Tables[0].Rows[r][i].Equals(System.DBNull.Value))
									strInsert2+="null,";
								else if(adods.Tables[0].Rows[r][i].Equals(""))
									strInsert2+="'',";
								else
									strInsert2+=adods.Tables[0].Rows[r][i].ToString().Replace("'", ",").Replace(";", "；") +",";
								break;
						}
					}
					
					// Each line again ends in ';', so files from both writers are read the same
					// way by DataInput.
					strInsert2=strInsert2.Substring(0, strInsert2.Length -1);
					strInsert2=strInsert2+ ");";
					
					sqlstr=strInsert + strInsert2;
					AddStr = sqlstr;
					swt.WriteLine(sqlstr);

					datacount++;
				}

			}
			catch (Exception e)
			{
				throw new Exception("错误:" + e.Message + "\r\n" + "详细出错语句：" + AddStr);
			}
		}
		#endregion

		/// <summary>
		/// The guard keeps the index from going below the first tab.
		/// </summary>
		private void btnP_Click(object sender, System.EventArgs e)
		{
			if(this.DataTab.SelectedIndex!=0)
				this.DataTab.SelectedIndex--;		
		}
	}
}
