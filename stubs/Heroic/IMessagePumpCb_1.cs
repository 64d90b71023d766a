// Stand-in for the optional wood-packaging module that the message processing loads from the start
// folder: each receipt it gets is kept as a file in the folder of the setting WoodReceipts, named by
// the method and the time.
using System;
using System.IO;
using System.Xml;
using StubSupport;

namespace Heroic.TempAnalyse.NineTowns2.Frameworks.InterfaceMP1.lwq
{
	public class IMessagePumpCb_1
	{
		public void OnCreateProductBatchReceipt(XmlDocument doc)
		{
			Keep("OnCreateProductBatchReceipt",doc);
		}

		public void OnIdentifierReceipt(XmlDocument doc)
		{
			Keep("OnIdentifierReceipt",doc);
		}

		public void OnResultReportReceipt(XmlDocument doc)
		{
			Keep("OnResultReportReceipt",doc);
		}

		public void OnSpecificationReceipt(XmlDocument doc)
		{
			Keep("OnSpecificationReceipt",doc);
		}

		public void OnStoreStatusReceipt(XmlDocument doc)
		{
			Keep("OnStoreStatusReceipt",doc);
		}

		static void Keep(string method,XmlDocument doc)
		{
			doc.Save(Path.Combine(StubSettings.Folder("WoodReceipts"),method+"_"+DateTime.Now.ToString("yyyyMMddHHmmssfff")+".xml"));
		}
	}
}
