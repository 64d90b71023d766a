/*
 * Record that ProcessXML.GenerateEntForm fills from a message's CtrlItemForm nodes and saves with
 * IsValid set to true.
 */
using System;

namespace TORVEVIA.CommonComonents.XRMapping
{
	/// <summary>
	/// 企业质控表单（由下发的质控表单生成）
	/// </summary>
	public class EntCtrlItemForm
	{
		public string EnterpriseCode { get; set; }
		public string CtrlItemFormCode { get; set; }
		public string CtrlItemFormName { get; set; }
		public string ProductCiqCode { get; set; }
		public DateTime ReceiveDate { get; set; }
		public bool IsValid { get; set; }
	}
}
