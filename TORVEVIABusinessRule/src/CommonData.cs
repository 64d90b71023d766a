/*
 * Holds the shared reference records (CIQ-to-HS code pairs, HS codes, standard units, enterprise
 * products) alongside stateless helpers. The helpers read records through ORMappingGoatUtil.find
 * with one positional "?" argument, save an enterprise product through ORMappingGoatUtil.save, or
 * forward a message to the platform through PlatformClient.SendMessage with a fixed receiver name.
 * The single-record lookups take the first row of the result and return null when nothing matches,
 * while the CIQ lookup returns the whole list. No helper keeps state, so they can be called in any
 * order.
 */
using System.Collections;
using ORMapping;

namespace TORVEVIA.BusinessRule.CommonData
{
	public class CommonDataMgr
	{
		/// <summary>
		/// 经平台发送报文给iCSP服务端
		/// </summary>
		public static void SendMessage2iCSPServer(string topic,int version,string body)
		{
			// The receiver name "iCSPServer" is the only difference from SendMessage2iCSPClient;
			// topic, version and body are passed on as given.
			iCSP.Stub.PlatformClient.SendMessage("iCSPServer",topic,version,body);
		}

		/// <summary>
		/// 经平台发送报文给iCSP客户端
		/// </summary>
		public static void SendMessage2iCSPClient(string topic,int version,string body)
		{
			iCSP.Stub.PlatformClient.SendMessage("iCSPClient",topic,version,body);
		}

		/// <summary>
		/// CIQ编码对应的HS编码，按HS编码降序
		/// </summary>
		public static ArrayList GetCIQVSHSByCIQCode(string ciqCode)
		{
			ArrayList args=new ArrayList();
			args.Add(ciqCode);
			// Because rows are ordered by HS code descending, a caller that takes element 0 gets
			// the highest HS code mapped to this CIQ code.
			return ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.CommonData.CIQVSHS where CIQCode=? order by HSCode desc",args,1);
		}

		public static HsCode GetHsCodeByID(string hsCode)
		{
			ArrayList args=new ArrayList();
			args.Add(hsCode);
			ArrayList list=ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.CommonData.HsCode where HSCode=?",args,1);
			// If several rows match, only the first is used; with none the method returns null, so
			// callers must check before reading fields.
			return list.Count>0?(HsCode)list[0]:null;
		}

		public static StdUnit GetStdUnitByID(string stdUnitCode)
		{
			ArrayList args=new ArrayList();
			args.Add(stdUnitCode);
			ArrayList list=ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.CommonData.StdUnit where StdUnitCode=?",args,1);
			return list.Count>0?(StdUnit)list[0]:null;
		}
	}

	/// <summary>
	/// CIQ编码与HS编码对照
	/// </summary>
	public class CIQVSHS
	{
		public string CIQCode { get; set; }
		public string HSCode { get; set; }
	}

	/// <summary>
	/// HS编码
	/// </summary>
	public class HsCode
	{
		public string HSCode { get; set; }
		public string HSCName { get; set; }
		public string StdUnitDode { get; set; }
	}

	/// <summary>
	/// 标准计量单位（StdUnitType为"2"是重量单位）
	/// </summary>
	public class StdUnit
	{
		public string StdUnitCode { get; set; }
		public string StdUnitCName { get; set; }
		public string StdUnitType { get; set; }
	}

	/// <summary>
	/// 企业产品
	/// </summary>
	public class EntProduct
	{
		public string EntProductId { get; set; }
		public string ProductHSCode { get; set; }
		public string HSUnitQuantityID { get; set; }
		public string HSUnitQuantityName { get; set; }
		public string HSUnitWeightID { get; set; }
		public string HSUnitWeightName { get; set; }
		public bool CountByQuantity { get; set; }
		public double RatioToHSUnitQuantity { get; set; }
		public double RatioToHSUnitWeight { get; set; }
		public string EntUnitQuantityName { get; set; }
		public string EntUnitWeightName { get; set; }
		public int DelFlag { get; set; }
	}

	public class EntProductMgr
	{
		public void SaveEntProduct(EntProduct entProduct)
		{
			// The whole save is left to ORMappingGoatUtil.save; nothing is checked here, so a null
			// product reaches the mapper as is.
			ORMappingGoatUtil.save(entProduct,1);
		}
	}

	/// <summary>
	/// 企业产品辅助信息
	/// </summary>
	public class EntProductSub
	{
		public string EntProductSubId { get; set; }
		public string EnterpriseCode { get; set; }
		public string ProductCiqCode { get; set; }
		public string ProdName { get; set; }
		public string ProdModel { get; set; }
	}
}
