/*
 * Writes a display label into MyType for each row of the backupset table from its Type code, then
 * returns a filtered, sorted view of that table.
 */
namespace TORVEVIA.CommonComponents.XBackup
{
	using System;
	using System.Data;
	/// <summary>
	/// RestoreDataview 的摘要说明。
	/// </summary>
	public class RestoreDataview
	{
		public RestoreDataview()
		{
		}
		public DataView LoadFileDataView(DataSet ds ,string strRowfilter, string strSort)
		{
			foreach (DataRow Row  in ds.Tables["backupset"].Rows)
			{
				switch (Row["Type"].ToString())
				{
					case "D" :
						Row["MyType"] = "完全备份"  ;
						break;
					case "I" :
						Row["MyType"] = "增量备份"  ;
						break;
					case "L":
						Row["MyType"] = "日志备份"  ;
						break;
				}
			}
			DataView DtView   = new DataView(ds.Tables["backupset"]);
			// An empty filter shows only type D rows, and an empty sort lists the latest
			// backup_finish_date first.
			if ( strRowfilter != "")
				DtView.RowFilter  = strRowfilter;
			else
				DtView.RowFilter  = "type = 'D'";
			if (strSort != "")
				DtView.Sort = strSort ;
			else
				DtView.Sort = "backup_finish_date desc"  ;
			return DtView ;
		}
	}
}
