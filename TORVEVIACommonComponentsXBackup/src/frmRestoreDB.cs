/*
 * Restore settings dialog that picks its content at load time. It reads the platform stub and the
 * server instance id from AppDomain data and asks the stub for that instance's database info. An
 * OLE DB provider gets an AccessRestoreDataBase control built with the data source; any other
 * provider gets a RestoreDataBase control. The chosen control is docked to fill the content panel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using iCSP.Stub;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using ORMapping.Utils;

namespace TORVEVIA.CommonComponents.XBackup
{
    /// <summary>
    /// Summary description for frmRestoreDB.
    /// </summary>
    public class frmRestoreDB : System.Windows.Forms.Form
    {
        /// <summary>
        /// Host for the restore control added at load time; it is docked to fill the whole dialog.
        /// </summary>
        private System.Windows.Forms.Panel contentPanel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public frmRestoreDB()
        {
            ///
            /// Required for Windows Form Designer support
            ///
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.contentPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(630, 411);
            this.contentPanel.TabIndex = 0;
            // 
            // frmRestoreDB
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(630, 411);
            this.Controls.Add(this.contentPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRestoreDB";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "数据库恢复设置";
            this.Load += new System.EventHandler(this.frmRestoreDB_Load);
            this.ResumeLayout(false);

        }
        #endregion

        private void frmRestoreDB_Load(object sender, System.EventArgs e)
        {
            AppDomain domainCurrent = AppDomain.CurrentDomain;
            // The AppDomain values "stub" and "svrInstanceID" must be set before the form loads,
            // because they are cast and used without checks.
            IPlatformClient stub = (IPlatformClient)domainCurrent.GetData("stub");
            string svrInst = (string)domainCurrent.GetData("svrInstanceID");
            IDBInfo db = stub.getDBInfo(svrInst);
            // The provider code chooses the control: OLE DB means a file-based database that is
            // restored from its data source.
            if (db.getDBMSProvider() == db.DBMSPROVIDER_OLEDB)
            {
                // The data source of the database is passed in so the control knows which database
                // to restore.
                AccessRestoreDataBase ctrl = new AccessRestoreDataBase(db.getDataSource());
                ctrl.Dock = DockStyle.Fill;
                contentPanel.Controls.Add(ctrl);
                contentPanel.Refresh();
            }
            else
            {
                // Every provider other than OLE DB uses this control, which takes no constructor
                // arguments.
                RestoreDataBase ctrl = new RestoreDataBase();
                ctrl.Dock = DockStyle.Fill;
                contentPanel.Controls.Add(ctrl);
                contentPanel.Refresh();
            }
        }


    }
}
