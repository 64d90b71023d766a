/*
 * Reads compose batches by batch ID and enterprise code through the O/R mapper, and sends one to
 * the "iDecl" receiver as XML built from its public properties.
 */
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using ORMapping;

namespace TORVEVIA.BusinessRule.Declare
{
	public class ComposeBatchMgr
	{
		/// <summary>
		/// 按组批号和企业代码取组批
		/// </summary>
		public static ArrayList GetComposeBatchToPK(string composeBatchId,string techRegCode)
		{
			ArrayList args=new ArrayList();
			args.Add(composeBatchId);
			args.Add(techRegCode);
			// The arguments are bound by position, so the order of the Add calls must match the
			// two "?" marks: batch ID first, then the code compared with EnterpriseCode.
			return ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.Declare.ComposeBatch where ComposeBatchID=? and EnterpriseCode=?",args,1);
		}

		/// <summary>
		/// 把组批（属性序列化为XML）发给报检系统iDecl
		/// </summary>
		public static void SendGoods2iDecl(ComposeBatch batch)
		{
			StringWriter writer=new StringWriter();
			// XmlSerializer writes every public read/write property, so adding a property to
			// ComposeBatch also changes the body sent to iDecl.
			new XmlSerializer(typeof(ComposeBatch)).Serialize(writer,batch);
			iCSP.Stub.PlatformClient.SendMessage("iDecl","ComposeBatch",1,writer.ToString());
		}
	}

	/// <summary>
	/// 组批
	/// </summary>
	public class ComposeBatch
	{
		public string EnterpriseCode { get; set; }
		public string ComposeBatchID { get; set; }
		public int Status { get; set; }
		public int ReceivedStatus { get; set; }
	}
}
