/*
 * Looks up a CIQ-issued control form by its code through ORMappingGoatUtil.find, returning the
 * first match or null when none matches.
 */
using System.Collections;
using ORMapping;

namespace TORVEVIA.BusinessRule.CtrlForm
{
	public class ControlFormMgr
	{
		/// <summary>
		/// 按编码取CIQ下发的质控表单，不存在时返回null
		/// </summary>
		public static CIQControlForm GetCIQControlFormByID(string ctrlItemFormCode)
		{
			ArrayList args=new ArrayList();
			args.Add(ctrlItemFormCode);
			ArrayList list=ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.CtrlForm.CIQControlForm where CtrlItemFormCode=?",args,1);
			return list.Count>0?(CIQControlForm)list[0]:null;
		}
	}

	/// <summary>
	/// CIQ下发的质控表单
	/// </summary>
	public class CIQControlForm
	{
		public string CtrlItemFormCode { get; set; }
	}
}
