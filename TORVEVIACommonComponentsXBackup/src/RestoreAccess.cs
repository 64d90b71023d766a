/*
 * Helper routines for database backup and restore. loadPlanDocument reads the backup plan XML from
 * the path built by getXMLPath. ZipData and UnZipData pack a byte array into a single-entry zip
 * archive in memory and take it back out. GetTaskName finds the first free numbered Task Scheduler
 * task name for a daily, weekly or monthly plan. GetVersion reads the product version from the
 * system parameter table over OLE DB, and DataSetLoad pulls SQL Server backup history from msdb
 * into a DataSet and adds columns for the caller to fill.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.IO;
using ORMapping.Utils;
using System.Xml;
using TaskScheduler;
using System.Data.Common;
using ORMapping.Accesslayer.DataProvider;

namespace TORVEVIA.CommonComponents.XBackup
{
    /// <summary>
    /// Summary description for RestoreAccess.
    /// </summary>
    public class RestoreAccess
    {
        public RestoreAccess()
        {
        }

        /// <summary>
        ///loading the plan scheduler of windows 
        /// </summary>
        /// <returns></returns>
        public XmlDocument loadPlanDocument()
        {
            XmlDocument xmldoc = null;
            try
            {
                xmldoc = new XmlDocument();
                // The path is built again in the handler, so a missing file is rethrown with the
                // path in its message and the original exception kept as the inner one.
                xmldoc.Load(getXMLPath());
                return xmldoc;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw new Exception(getXMLPath() + "不存在", ex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string getXMLPath()
        {            
            // The file name is appended with no separator, so BaseDirectory must already end with
            // one.
            return AppConfigurationSettings.BaseDirectory + "DBBackupPlan.xml";
        }


        /// <summary>
        /// Produces a complete zip archive holding one entry named "xml" that contains the whole
        /// buffer, compressed at level 6 on SharpZipLib's 0 to 9 scale.
        /// </summary>
        public byte[] ZipData(byte[] buffer)
        {
            byte[] content = null;
            MemoryStream ms = null;
            ZipOutputStream s = null;
            try
            {

                Crc32 crc32 = new Crc32();
                ms = new MemoryStream();
                s = new ZipOutputStream(ms);
                s.SetLevel(6);
                ZipEntry entry = new ZipEntry("xml");
                entry.DateTime = DateTime.Now;

                // The CRC of the full buffer is set on the entry before it is written, so the
                // entry header carries its checksum.
                crc32.Reset();
                crc32.Update(buffer);
                entry.Crc = crc32.Value;

                s.PutNextEntry(entry);
                s.Write(buffer, 0, buffer.Length);
                // Finish writes the archive's trailing directory, so the memory stream holds the
                // whole archive before it is copied out.
                s.Finish(); //压缩完成
                content = new byte[ms.Length];
                // Writing leaves the position at the end, so it is moved back to the start before
                // the bytes are read into content.
                ms.Seek(0, SeekOrigin.Begin ); //读取之前位置归零
                ms.Read(content, 0, content.Length);
            }
            finally
            {
                ms.Close();
                s.Close();
            }
            return content;
        }

        /// <summary>
        /// Reads every entry of an in-memory zip archive. It returns the bytes of the last entry
        /// that has a file name, or null if there is none.
        /// </summary>
        public byte[] UnZipData(byte[] data)
        {
            byte[] content = null;
            MemoryStream ms = new MemoryStream();
            ms.Write(data, 0, data.Length);
            // The position is reset after the write so that ZipInputStream reads from the first
            // byte.
            ms.Seek(0, SeekOrigin .Begin); //在解压之前位置归零

            ZipInputStream s = new ZipInputStream(ms);
            ZipEntry theEntry;
            byte[] buffer = null;
            while ((theEntry = s.GetNextEntry()) != null)
            {
                string fileName = System.IO.Path.GetFileName(theEntry.Name);
                // Entries whose name ends in a path separator have an empty file name, so
                // directory entries are skipped.
                if (fileName != String.Empty)
                {
                    MemoryStream m = new MemoryStream();
                    int size = 2048;
                    buffer = new byte[2048];
                    while (true)
                    {
                        // The entry is copied in chunks of at most 2048 bytes until Read returns 0
                        // at the end of that entry.
                        size = s.Read(buffer, 0, buffer.Length);
                        if (size > 0)
                        {
                            m.Write(buffer, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    content = new byte[m.Length];
                    m.Seek(0, SeekOrigin.Begin);
                    m.Read(content, 0, content.Length);
                    m.Close();
                }
            }
            s.Close();
            return content;
        }

        /// <summary>
        /// Any TaskType other than "RunDaily" or "RunWeekly" gets the monthly prefix. Names are
        /// tried as prefix plus 1, 2, 3 and so on, and the first one with no task is returned. If
        /// st is null, or a lookup throws, the result stays at prefix plus "1".
        /// </summary>
        public string GetTaskName(Scheduler st, string TaskType)
        {
            string result = "";
            String strStart = "";
            if (TaskType == "RunDaily") strStart = "iQSDBTaskOfDay_";
            else if (TaskType == "RunWeekly") strStart = "iQSDBTaskOfWeek_";
            else strStart = "iQSDBTaskOfMonth_";

            result = strStart + "1";
            try
            {
                Task t = null;
                if (st != null)
                {

                    int i = 1;
                    bool taskExists = false;
                    while (true)
                    {
                        taskExists = false;
                        // For example, if "iQSDBTaskOfDay_1" and "iQSDBTaskOfDay_2" exist, the
                        // third lookup returns null and "iQSDBTaskOfDay_3" is the result.
                        t = st.Tasks[strStart + i.ToString()];
                        if (t != null)
                        {
                            taskExists = true;
                            // Each existing task is only probed for its existence, so it is
                            // disposed at once before the next number is tried.
                            t.Dispose();
                            t = null;
                        }
                        if (taskExists)
                        {
                            i++;
                        }
                        else
                        {
                            result = strStart + i.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        public string GetVersion()
        {
            // Only the connection string is taken from the factory's connection; a separate
            // OleDbConnection is opened so the positional "?" parameter can be used.
            OleDbConnection conn = new OleDbConnection(DataProviderFactory.createInstance().getNewConnection().ConnectionString);
            string strSQl = "select ParaValue from T_Base_SysPara where ParaName=?";
            OleDbCommand cmd = new OleDbCommand(strSQl, conn);
            conn.Open();
            OleDbDataReader read = null;
            String ret = "";
            try
            {
                IDbDataParameter p = cmd.CreateParameter();
                p.Value = "ProductVersion";
                p.DbType = DbType.String;
                cmd.Parameters.Add(p);
                read = cmd.ExecuteReader();
                // Only the first column of the first row is read; if no parameter row matches, an
                // empty string is returned.
                if (read.Read())
                    ret = read[0].ToString();
                return ret;
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                // The reader is closed before the connection, on both success and failure.
                if (read != null)
                    read.Close();
                conn.Close();
                conn = null;
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="strSql"></param>
        public DataSet DataSetLoad(string strTableName, string strSql, string mashine, string saPassword)
        {
            SqlConnection conn = new SqlConnection();
            DataSet m_outDataSet = new DataSet();
            string strconn = "data source= " + mashine + ";database=msdb;user id=sa;pwd= " + saPassword + " ; pooling = false";
            if (strconn == null)
            {
                return null;
            }
            conn.ConnectionString = strconn;
            conn.Open();
            SqlDataAdapter m_sqlDataAdapter = new SqlDataAdapter(strSql, strconn);
            m_sqlDataAdapter.Fill(m_outDataSet, strTableName);

            System.Data.DataColumn[] dc = new System.Data.DataColumn[10];
            // Keys the table on backup_set_id.
            dc[0] = m_outDataSet.Tables["backupset"].Columns["backup_set_id"];
            m_outDataSet.Tables["backupset"].PrimaryKey = dc;

            //添加新列
            DataColumn dcIsRestore = new DataColumn();
            dcIsRestore.DefaultValue = false;
            dcIsRestore.ColumnName = "IsRestore";
            dcIsRestore.DataType = typeof(System.Boolean);
            m_outDataSet.Tables["backupset"].Columns.Add(dcIsRestore);

            DataColumn dcType = new DataColumn();
            dcType.DefaultValue = "";
            dcType.ColumnName = "MyType";
            dcType.DataType = typeof(System.String);
            m_outDataSet.Tables["backupset"].Columns.Add(dcType);

            int dsCount = m_outDataSet.Tables["backupset"].Rows.Count;
            //删除日志文件
            try
            {
                // Row 0 is kept. After that, while the row at index 1 has Type "L" (a log backup),
                // it is deleted and AcceptChanges removes it, so the next row moves into index 1.
                // The loop stops at the first other type. For example, types D, L, L, D, L become
                // D, D, L.
                for (int i = 1; i < dsCount; i++)
                {
                    if (m_outDataSet.Tables["backupset"].Rows[1]["Type"].ToString() == "L")
                    {
                        m_outDataSet.Tables["backupset"].Rows[1].Delete();
                        m_outDataSet.AcceptChanges();
                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors while trimming are shown in a message box rather than thrown, and the
                // partly trimmed DataSet is still returned.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
            finally
            {
                conn.Close();
            }
            return m_outDataSet;
        }


    }
}
