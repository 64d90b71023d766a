/*
 * Defines the production batch and storage adjustment records. It also provides a lookup that
 * finds one batch by batch ID and enterprise code through the O/R mapper, returning null when none
 * matches.
 */
using System;
using System.Collections;
using ORMapping;

namespace TORVEVIA.BusinessRule.ProdBatchMgr
{
	public class ProductBatchMgr
	{
		/// <summary>
		/// 按生产批号和企业代码取生产批，不存在时返回null
		/// </summary>
		public static ProductBatch GetProductBatchByID(string productBatchId,string enterpriseCode,int flag)
		{
			ArrayList args=new ArrayList();
			args.Add(productBatchId);
			args.Add(enterpriseCode);
			// Unlike the other lookups, this one hands the caller's flag to find instead of a
			// fixed 1; the two "?" marks are filled from args in Add order.
			ArrayList list=ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.ProdBatchMgr.ProductBatch where ProductBatchID=? and EnterpriseCode=?",args,flag);
			return list.Count>0?(ProductBatch)list[0]:null;
		}
	}

	/// <summary>
	/// 生产批
	/// </summary>
	public class ProductBatch
	{
		public string EnterpriseCode { get; set; }
		public string ProductBatchID { get; set; }
		public string EntProductId { get; set; }
		public decimal StorageAmount { get; set; }
		public decimal PassedAmount { get; set; }
		public decimal HSPassedAmount { get; set; }
	}

	/// <summary>
	/// 库存调整记录
	/// </summary>
	public class StorageAdjust
	{
		public string EnterpriseCode { get; set; }
		public string ProductBatchID { get; set; }
		public string ExportComposeBatchID { get; set; }
		public DateTime OperateTime { get; set; }
		public string OtherOutputReason { get; set; }
		public decimal CIQPassedQuantity { get; set; }
		public decimal PreStorage { get; set; }
		public decimal NewStorage { get; set; }
	}
}
