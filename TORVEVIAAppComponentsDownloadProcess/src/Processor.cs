/*
 * Takes a downloaded message as bytes, parses it as XML, and stores or applies its content in the
 * database according to a topic id and an action code. ProcessDownloadedData is the entry point.
 * It opens an OleDb connection and sends the "D" action to ProcessDeleteAction. Three topics go to
 * helpers that manage their own work on that connection. Every other known topic runs inside one
 * transaction, mostly through ProcessXML.XmlToDatabase with a named mapping file. Helpers read
 * fields through GetEntProductFieldInfo, which throws XRMappingException for a missing node, and
 * bind positional parameters through SetParam.
 */
using System;
using System.Xml;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using TORVEVIA.Framework.InterfaceMP1;
using TORVEVIA.CommonComonents.XRMapping;
using TORVEVIA.BusinessRule.Declare;
using TORVEVIA.BusinessRule.CtrlForm;
using TORVEVIA.BusinessRule.CommonData;
using System.Collections;
using ORMapping.Configuration;
using TORVEVIA.BusinessRule.ProdBatchMgr;

namespace TORVEVIA.AppComponents.DownloadProcess
{
	public class Processor
	{
		/// <summary>
		/// Returns true when the message was handled and false for an unknown topic on the
		/// non-delete path; failures surface as exceptions. The whole body runs under a lock on the
		/// Processor type, so calls from different threads run one after another. mp only chooses
		/// which CommonDataMgr send method forwards the XML: non-null selects the server variant,
		/// null the client one.
		/// </summary>
		public static bool ProcessDownloadedData(string topic_id,byte[] data,IMessagePump_1 mp,string strAction)
		{
			lock(typeof(Processor))
			{
				ProcessXML pXmlData=new ProcessXML();
				XmlDocument xmlDoc=new XmlDocument();
				MemoryStream stream=new MemoryStream(data);
				xmlDoc.Load(stream);
				stream.Close();

				// Only the connection string is taken from the provider's connection; this method
				// builds and owns its own OleDbConnection and closes it in each finally block
				// below.
				OleDbConnection connection=new OleDbConnection(ORMapping.Accesslayer.DataProvider.DataProviderFactory.createInstance().getNewConnection().ConnectionString);
				connection.Open();

				// Only an action that trims to exactly "D" takes the delete path. That path
				// returns true for any topic, including topics whose case in ProcessDeleteAction
				// does nothing or that it does not list.
				if ((strAction.Trim()!="")&&(strAction.Trim()=="D"))
				{
					try
					{
						ProcessDeleteAction(topic_id,xmlDoc,connection);
						return true;
					}
					finally
					{
						connection.Close();
					}
				}
				// These three topics run before any transaction is opened, because their helpers
				// either open their own transaction on this connection or run commands without
				// one.
				if(topic_id=="EnterpriseProductInfo;4")
				{
					try
					{
						ProcessEntProduct(xmlDoc,connection);
						// ProcessEntProduct has appended HS code, product name and EntProductId
						// nodes to xmlDoc, so the forwarded InnerXml carries those additions.
						if(mp!=null)
							TORVEVIA.BusinessRule.CommonData.CommonDataMgr.SendMessage2iCSPServer("ProductInfo",1,xmlDoc.InnerXml);
						else
							TORVEVIA.BusinessRule.CommonData.CommonDataMgr.SendMessage2iCSPClient("ProductInfo",1,xmlDoc.InnerXml);
						return true;
					}
					finally
					{
						connection.Close();
					}
				}
				if(topic_id=="INSPComposeBatchReceived;4")
				{
					try
					{
						ProcessComposeBatchReceived(xmlDoc,connection,mp);
						return true;
					}
					finally
					{
						connection.Close();
					}
				}
				if(topic_id=="SPVPbatchPreauditConfirm;4")
				{
					try
					{
						ProcessPbatchPreauditConfirm(xmlDoc,connection);
						return true;
					}
					finally
					{
						connection.Close();
					}
				}
				// Declared outside the try so the finally block can still read it after a commit,
				// a rollback or the default return.
				OleDbTransaction transaction=null;
				string strDupCtrlID="";
				try
				{
					transaction=connection.BeginTransaction();
					switch(topic_id)
					{
						// The first pass records only the first CtrlItemFormCode that
						// ControlFormMgr already knows. All forms are still stamped and mapped,
						// including the duplicate. The entity form is generated only when no
						// duplicate was found, and any failure in that generation is swallowed.
						case "CtrlForm;4":
							// One timestamp is taken so every form in the message gets the same
							// receive time, written in a 24-hour format with seconds.
							DateTime dtNow=System.DateTime.Now;
							XmlNodeList nodes=xmlDoc.SelectNodes("ES/CtrlItemForm");
							XmlNode codeNode=null;
							foreach(XmlNode item in nodes)
							{
								codeNode=item.SelectSingleNode("CtrlItemFormCode");
								if(codeNode!=null)
								{
									if (ControlFormMgr.GetCIQControlFormByID(codeNode.InnerText)!=null)
									{
										strDupCtrlID=codeNode.InnerText;
										break;
									}
								}
							}
							foreach(XmlNode item in nodes)
							{
								// The new element goes after the item's existing children, so the
								// mapping read by XmlToDatabase below sees it as one more child
								// field.
								XmlNode nodeReceiveTime=xmlDoc.CreateNode(XmlNodeType.Element,"接收日期",null);
								nodeReceiveTime.InnerText=dtNow.ToString("yyyy-MM-dd HH:mm:ss");
								item.AppendChild(nodeReceiveTime);
							}
							pXmlData.XmlToDatabase("表单规则映射.xml",xmlDoc,transaction);
							try
							{
								XmlNode root=xmlDoc.DocumentElement;
								if((root!=null)&&(strDupCtrlID.Length<=0))
									pXmlData.GenerateEntForm(root);
							}
							catch
							{
							}
							break;
						// The forward is wrapped in an empty catch, so a send failure does not
						// stop the commit of the enterprise data mapped just before it.
						case "EnterpriseInfo;4":
							pXmlData.XmlToDatabase("企业信息映射.xml",xmlDoc,transaction);
							try
							{
								if(mp!=null)
									TORVEVIA.BusinessRule.CommonData.CommonDataMgr.SendMessage2iCSPServer("EnterpriseInfo",1,xmlDoc.InnerXml);
								else
									TORVEVIA.BusinessRule.CommonData.CommonDataMgr.SendMessage2iCSPClient("EnterpriseInfo",1,xmlDoc.InnerXml);
							}
							catch
							{
							}
							break;
						case "SPVProductBatchReformNotice;4":
							pXmlData.XmlToDatabase("整改通知映射.xml",xmlDoc,transaction);
							break;
						// Each form gets an abolish time and a validity flag of "False". The same
						// document is then mapped twice, with two different mapping files, inside
						// the one transaction.
						case "CtrlFormAbolish;4":
							DateTime dtAbolish=System.DateTime.Now;
							nodes=xmlDoc.SelectNodes("ES/CtrlItemForm");
							foreach(XmlNode item in nodes)
							{
								XmlNode nodeAbolishdate=xmlDoc.CreateNode(XmlNodeType.Element,"作废时间",null);
								nodeAbolishdate.InnerText=dtAbolish.ToString("yyyy-MM-dd HH:mm:ss");
								item.AppendChild(nodeAbolishdate);
								XmlNode nodeStatus=xmlDoc.CreateNode(XmlNodeType.Element,"是否有效",null);
								nodeStatus.InnerText="False";
								item.AppendChild(nodeStatus);
							}
							pXmlData.XmlToDatabase("表单废除指令映射.xml",xmlDoc,transaction);

							pXmlData.XmlToDatabase("企业表单废除指令映射.xml",xmlDoc,transaction);
							break;
						// The Wood topics write nothing through the transaction. WoodProcess
						// passes the document to an external method, so the commit below does not
						// cover what that method does.
						case "WoodCreateProductBatchReceipt;4":
							WoodProcess("OnCreateProductBatchReceipt", xmlDoc); 
							break;
						case "WoodIdentifierReceipt;4":
							WoodProcess("OnIdentifierReceipt", xmlDoc);
							break;
						case "WoodResultReportReceipt;4":
							WoodProcess("OnResultReportReceipt", xmlDoc);
							break;
						case "WoodSpecificationReceipt;4":
							WoodProcess("OnSpecificationReceipt", xmlDoc); 
							break;
						case "WoodStoreStatusReceipt;4":
							WoodProcess("OnStoreStatusReceipt", xmlDoc); 
							break;
						// The recompose updates are enlisted in this transaction, so they commit
						// or roll back with it.
						case "INSPComposeBatchDictate;4":
							ReComposeCommandProcess(xmlDoc, transaction); 
							break;
						case "RecordEntForm;4":
							pXmlData.XmlToDatabase("生产记录表单映射.xml",xmlDoc,transaction);
							break;
						// The pass notice itself is mapped through this transaction, but the batch
						// updates go through an ORM broker whose own transaction commits inside
						// ProcessDeclarePass.
						case "INSPDeclarePassNotice;4":
							ProcessDeclarePass(xmlDoc, transaction);
							break;
						case "EntProductPropertiesInfo;4":
							pXmlData.XmlToDatabase("企业产品监管属性映射.xml",xmlDoc,transaction);
							break;
						// The finally block still closes the connection; the begun transaction is
						// left uncommitted.
						default:
							return false;
					}
					transaction.Commit();
					return true;
				}
				catch(Exception ex)
				{
					// transaction is still null only when BeginTransaction itself threw.
					if(transaction!=null)
						transaction.Rollback();
					throw ex;
				}
				finally
				{
					connection.Close();
					// This runs after a commit, a rollback or a default return. If a duplicate
					// control form code was recorded, this exception replaces the return value of
					// true, or replaces an exception already in flight.
					if(strDupCtrlID.Length>0)
						throw new Exception("质控标准重复下发，CtrlItemFormCode为"+strDupCtrlID);
				}
			}

		}
		/// <summary>
		/// Handles the "D" action. Two product topics clear ExmporMonitorFlag for each item,
		/// binding the item's TechRegCode as EnterpriseCode. Record forms are deleted by
		/// EnterpriseCode and DocID. Every other topic falls through doing nothing. There is no
		/// transaction here, so items handled before a failing item stay changed.
		/// </summary>
		static void ProcessDeleteAction(string topic_id,XmlDocument xmlDoc,OleDbConnection connection)
		{
			OleDbCommand cmd=connection.CreateCommand();
			try
			{
				string strSQL="";
				XmlNodeList nodes=null;
				XmlNode node=null;
				switch(topic_id)
				{
					case "CtrlForm;4":
						break;
					case "EnterpriseProductInfo;4"://企业产品信息
						nodes=xmlDoc.SelectNodes("ES/EnterpriseProductInfo");
						if(nodes.Count==0)
							throw new XRMappingException("报文中不存在企业产品信息");
						// Parameters are added in the order of the "?" marks and cleared after
						// each item, so the next item starts with an empty collection.
						foreach(XmlNode item in nodes)
						{
							strSQL="update T_Base_EntProductSuperviseInfo set ExmporMonitorFlag=0 where EnterpriseCode=? and ProductCiqCode=?";
							node=item.SelectSingleNode("TechRegCode");
							SetParam(cmd,node.InnerText.Trim(),DbType.String);
							node=item.SelectSingleNode("ProductCIQCode");
							SetParam(cmd,node.InnerText.Trim(),DbType.String);
							cmd.CommandText=strSQL;
							cmd.ExecuteNonQuery();
							cmd.Parameters.Clear();
						}
						break;
					case "INSPComposeBatchReceived;4":
						break;
					case "EnterpriseInfo;4":
						break;
					case "SPVProductBatchReformNotice;4":
						break;
					case "CtrlFormAbolish;4":
						break;
					case "WoodCreateProductBatchReceipt;4":
						break;
					case "WoodIdentifierReceipt;4":
						break;
					case "WoodResultReportReceipt;4":
						break;
					case "WoodSpecificationReceipt;4":
						break;
					case "WoodStoreStatusReceipt;4":
						break;
					case "INSPComposeBatchDictate;4":
						break;
					case "RecordEntForm;4"://生产批次记录表单废除指令
						nodes=xmlDoc.SelectNodes("ES/RecordEntForm");
						if(nodes.Count==0)
							throw new XRMappingException("报文中不存在企业生产记录表单信息");
						foreach(XmlNode item in nodes)
						{
							strSQL="delete from T_MM_RecordEntForm where EnterpriseCode=? and DocID=?";
							node=item.SelectSingleNode("TechRegCode");
							SetParam(cmd,node.InnerText.Trim(),DbType.String);
							node=item.SelectSingleNode("DocID");
							SetParam(cmd,node.InnerText.Trim(),DbType.String);
							cmd.CommandText=strSQL;
							cmd.ExecuteNonQuery();
							cmd.Parameters.Clear();
						}
						break;
					case "INSPDeclarePassNotice;4":
						break;
					case "EntProductPropertiesInfo;4"://企业产品监管属性
						nodes=xmlDoc.SelectNodes("ES/EntProductPropertiesInfo");
						if(nodes.Count==0)
							throw new XRMappingException("报文中不存在企业产品监管属性信息");
						foreach(XmlNode item in nodes)
						{
							strSQL="update T_Base_EntProductSuperviseInfo set ExmporMonitorFlag=0 where EnterpriseCode=? and ProductCiqCode=?";
							node=item.SelectSingleNode("TechRegCode");
							SetParam(cmd,node.InnerText.Trim(),DbType.String);
							node=item.SelectSingleNode("ProductCIQCode");
							SetParam(cmd,node.InnerText.Trim(),DbType.String);
							cmd.CommandText=strSQL;
							cmd.ExecuteNonQuery();
							cmd.Parameters.Clear();
						}
						break;
					case "SPVPbatchPreauditConfirm;4":
						break;
				
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// OleDb binds parameters to "?" by position, not by name, so callers must add them in
		/// statement order. A null value is stored as DBNull.
		/// </summary>
		static void SetParam(OleDbCommand command,object paramValue,DbType dbType)
		{
			IDbDataParameter param=command.CreateParameter();
			if(paramValue!=null)
				param.Value=paramValue;
			else
				param.Value=DBNull.Value;
			param.DbType=dbType;
			command.Parameters.Add(param);
		}

		/// <summary>
		/// Handles only the first PbatchPreauditConfirm item. It reads the batch's stored AudiFlag,
		/// combines it with the incoming flag as the switch describes, and writes the result back.
		/// The two parameters added for the select also serve the update, which is why they are
		/// cleared only in the outer finally. No transaction is used.
		/// </summary>
		static void ProcessPbatchPreauditConfirm(XmlDocument xmlDoc, OleDbConnection connection)
		{
			XmlNodeList nodes=xmlDoc.SelectNodes("ES/PbatchPreauditConfirm");
			if(nodes.Count==0)
				throw new XRMappingException("报文中不存在生产批预审回执信息");

			OleDbCommand cmd=connection.CreateCommand();
			XmlNode node=nodes[0];
			// The incoming flag is parsed before any query, so a non-integer value fails with a
			// FormatException before the database is read.
			int newau=int.Parse(GetEntProductFieldInfo(node,"AudiFlag"));
			int au=1;
			string strsql="select AudiFlag from T_P_ProductBatch where EnterpriseCode=? and ProductBatchID=?";
			cmd.CommandType=CommandType.Text;
			cmd.CommandText=strsql;
			OleDbDataReader dr=null;
			try
			{
				SetParam(cmd,GetEntProductFieldInfo(node,"TechRegCode"),DbType.String);
				SetParam(cmd,GetEntProductFieldInfo(node,"ProdbatchNo"),DbType.String);
				try
				{
					dr = cmd.ExecuteReader();
					// A missing batch row throws here. A NULL stored flag becomes an empty string
					// and makes int.Parse throw.
					if(dr.Read())
					{
						// This maps the stored state and the incoming AudiFlag to the new state.
						// From stored -1: 0 gives 0, 1 gives 1, anything else gives 2. From stored
						// 1: 0 gives 3, 1 gives 4, anything else gives 5. Stored 0 or 2 is
						// rejected. Any other stored value leaves au at its default of 1.
						switch(int.Parse(dr["AudiFlag"].ToString()))
						{
							case -1://未预审
								if(newau==0)
									au=0; //则设置预审中状态
								else
									if(newau==1)
									au=1;//设置通过状态
								else
									au=2;//设置异常状态
								break;
							case 0://预审中
								throw new XRMappingException("第一次生产批预审回执未通过");//直接抛出异常

							case 1://通过
								if(newau==0)
									au=3; //则设置二次预审中状态
								else
									if(newau==1)
									au=4;//设置二次审核通过状态
								else
									au=5;//设置二次审核异常状态
								break;
							case 2:
								throw new XRMappingException("第一次生产批预审回执异常");

						}
					}
					else
						throw new XRMappingException("生产批不存在");
				}
				catch(Exception ep)
				{
					throw ep;
				}
				finally
				{
					// The reader is closed in every case before the update below reuses the
					// command.
					if(dr!=null)
						dr.Close();
				}

				// Only au is placed in the text; the EnterpriseCode and ProductBatchID parameters
				// from the select bind again in the same order.
				strsql="update T_P_ProductBatch set AudiFlag='"+au.ToString()+"' where EnterpriseCode=? and ProductBatchID=?";
				cmd.CommandText=strsql;
				cmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				cmd.Parameters.Clear();
			}
		}


		

		/// <summary>
		/// 处理企业报检申请单下达的要求组批的报检拼柜指令（备用）
		/// </summary>
		/// <param name="xmlDoc"></param>
		/// <param name="connection"></param>
		static void ProcessComposeBatchReceived(XmlDocument xmlDoc,OleDbConnection connection,IMessagePump_1 mp)
		{
			// Only the first ComposeBatch item is used; an empty list throws before any command
			// runs.
			XmlNodeList nodes=xmlDoc.SelectNodes("ES/ComposeBatch");
			if(nodes.Count==0)
				throw new XRMappingException("报文中不存在组批回执信息");

			OleDbCommand cmd=connection.CreateCommand();
			XmlNode node=nodes[0];
			string strTechRegCode=GetEntProductFieldInfo(node,"TechRegCode");
			string strComposeBatchID=GetEntProductFieldInfo(node,"ComposeBatchNo");

			string strSQL="update T_P_ComposeBatch set ReceivedStatus=1 where EnterpriseCode=? and ComposeBatchID=?";
			cmd.CommandType=CommandType.Text;
			cmd.CommandText=strSQL;
			SetParam(cmd,strTechRegCode,DbType.String);
			SetParam(cmd,strComposeBatchID,DbType.String);
			try
			{
				// The status update runs without a transaction, so it remains even if loading or
				// forwarding the batch then fails.
				cmd.ExecuteNonQuery();
				ArrayList objs=TORVEVIA.BusinessRule.Declare.ComposeBatchMgr.GetComposeBatchToPK(strComposeBatchID,strTechRegCode);
				// A null or empty result skips the forward; otherwise only the first match is
				// sent, with ReceivedStatus set to match the update just made.
				if((objs!=null)&&(objs.Count>=1))
				{
					ComposeBatch cBatch=(ComposeBatch)objs[0];
					cBatch.ReceivedStatus=1;
					ComposeBatchMgr.SendGoods2iDecl(cBatch);
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		//处理并落地企业产品信息
		static void ProcessEntProduct(XmlDocument xmlDoc,OleDbConnection connection)
		{
			OleDbCommand cmd=connection.CreateCommand();
			XmlNodeList nodes=xmlDoc.SelectNodes("ES/EnterpriseProductInfo");
			if(nodes.Count==0)
				throw new XRMappingException("报文中不存在产品信息");
			// Only the first EnterpriseProductInfo is handled, with its own sub items.
			XmlNode node=nodes[0];
			
			string strTechRegCode=GetEntProductFieldInfo(node,"TechRegCode");
			string strProductCIQCode=GetEntProductFieldInfo(node,"ProductCIQCode");
			//取得报文中的IQ对照中的HS编码
			XmlNode nodeProdiqHSCODE=node.SelectSingleNode("ProductHSCode");
			XmlNode nodeProdiqName=node.SelectSingleNode("ProdcutName");            
			ArrayList list=null;
			string strProName="";
			// A missing HS node gets new code and name nodes. An empty CIQ-to-HS list throws. If
			// no entry's HS code exists in the HS table, the code keeps two spaces and the name
			// stays empty.
			if(nodeProdiqHSCODE==null)
			{
				XmlNode nodeHSCodeNew=xmlDoc.CreateNode(XmlNodeType.Element,"ProductHSCode",null);
				XmlNode nodeHSNameNew=xmlDoc.CreateNode(XmlNodeType.Element,"ProductHSName",null);
				nodeHSCodeNew.InnerText="  ";
				nodeHSNameNew.InnerText="";
				list=TORVEVIA.BusinessRule.CommonData.CommonDataMgr.GetCIQVSHSByCIQCode(strProductCIQCode);
				if(list.Count>0)
				{
					//因为list是按HSCODE的降序排序的，则取最后一个存在于HS表的HSCODE值
					for(int i=list.Count-1;i>=0;i--)
					{
						HsCode hsn=TORVEVIA.BusinessRule.CommonData.CommonDataMgr.GetHsCodeByID(((CIQVSHS)list[i]).HSCode);
						if(hsn!=null)
						{
							nodeHSCodeNew.InnerText=hsn.HSCode;
							nodeHSNameNew.InnerText=hsn.HSCName;     
							strProName=hsn.HSCName;
							break;
						}
					}
				}
				else
					throw new XRMappingException("报文中的CIQCode("+strProductCIQCode+")不存在");
				node.AppendChild(nodeHSCodeNew);
				node.AppendChild(nodeHSNameNew);
			}
			else
			{
				// A present but blank HS node gets the same search, but here an empty list does
				// not throw; the node just keeps two spaces.
				if (nodeProdiqHSCODE.InnerText.Trim()=="")
				{
					nodeProdiqHSCODE.InnerText="  ";
					list=TORVEVIA.BusinessRule.CommonData.CommonDataMgr.GetCIQVSHSByCIQCode(strProductCIQCode);

					if(list.Count>0)
					{
						//因为list是按HSCODE的降序排序的，则取最后一个存在于HS表的HSCODE值
						for(int i=list.Count-1;i>=0;i--)
						{
							HsCode hsn=TORVEVIA.BusinessRule.CommonData.CommonDataMgr.GetHsCodeByID(((CIQVSHS)list[i]).HSCode);
							if(hsn!=null)
							{
								nodeProdiqHSCODE.InnerText=hsn.HSCode;
								if(nodeProdiqName!=null)
									nodeProdiqName.InnerText=hsn.HSCName;     
								strProName=hsn.HSCName;
								break;
							}
						}
					}
					

				}
			}
			// strProName is set only when an HS lookup above succeeded. A message with a non-blank
			// HS code and no name node therefore gets an empty name element.
			if(nodeProdiqName==null)
			{
				XmlNode nodeProdiqNameNew=xmlDoc.CreateNode(XmlNodeType.Element,"ProdcutName",null);

				nodeProdiqNameNew.InnerText=strProName;
				node.AppendChild(nodeProdiqNameNew);
			}
			else
			{
				if (nodeProdiqName.InnerText.Trim()=="")
					nodeProdiqName.InnerText=strProName;
			}

			//判断企业产品是否已4据入库
			ArrayList listInfo=new ArrayList();
			listInfo.Add(strTechRegCode);
			listInfo.Add(strProductCIQCode);
			// This reads the HS code as possibly filled in above, so the lookup key matches the
			// value that will be mapped.
			listInfo.Add(GetEntProductFieldInfo(node,"ProductHSCode"));
			ArrayList entproductnfos=ORMapping.ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.CommonData.EntProduct where EnterpriseCode=? and ProductCiqCode=? and ProductHSCode=?",listInfo,1);

			// The id is appended before mapping so the mapping writes either the existing id or a
			// new GUID in "N" format: 32 hex digits, no hyphens.
			XmlNode nodeProductID=xmlDoc.CreateElement("EntProductId");
			if(entproductnfos.Count>0)
				nodeProductID.InnerText=((EntProduct)entproductnfos[0]).EntProductId;
			else
				nodeProductID.InnerText=Guid.NewGuid().ToString("N");
			node.AppendChild(nodeProductID);
			
			// The transaction covers only the mapping; the ORM finds, deletes and saves below run
			// outside it.
			OleDbTransaction trans=connection.BeginTransaction();
			try
			{
				//处理企业产品表
				ProcessXML pXmlData=new ProcessXML();
				pXmlData.XmlToDatabase("企业产品信息映射.xml",xmlDoc,trans);
				trans.Commit();
			}
			catch(Exception ex)
			{
				trans.Rollback();
				throw ex;
			}

			// Only a product that did not exist before gets unit fields. The loop repeats the same
			// query until the row written by the mapping is returned.
			if(entproductnfos.Count==0)
			{
				//刷新产品表信息
				while(entproductnfos.Count==0)
					entproductnfos=ORMapping.ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.CommonData.EntProduct where EnterpriseCode=? and ProductCiqCode=? and ProductHSCode=?",listInfo,1);
			   
				//设置新增加产品表的单位信息和HS单位信息
				EntProduct entProduct=(EntProduct)entproductnfos[0];
				string hscodeSave=entProduct.ProductHSCode;
				HsCode ht=CommonDataMgr.GetHsCodeByID(entProduct.ProductHSCode);
				if(ht==null)//在海关数据库中不存在
				{
					// A 10-digit code is retried in dotted form. Example: "1234567890" becomes
					// "12345678.90", which is looked up again.
					if(entProduct.ProductHSCode.Length==10)//判断是否是企业的10位HS编码
					{
						hscodeSave=hscodeSave.Substring(0,8)+"."+hscodeSave.Substring(8,2);
						ht=CommonDataMgr.GetHsCodeByID(hscodeSave);
						if(ht==null)
						{							
							// The mapping transaction has already committed, so the inserted
							// product is removed through the ORM before throwing.
							ORMapping.ORMappingGoatUtil.delete(entProduct);
							throw new Exception("该产品的HS编码不存在,需要更新HS编码表并重新处理该报文");
						}
					}
					else
					{
						ORMapping.ORMappingGoatUtil.delete(entProduct);
						throw new Exception("该产品的HS编码不存在,需要更新HS编码表并重新处理该报文");
					}
				}
				// ht is non-null here, because every path that leaves it null has already thrown.
				StdUnit stdUnit=CommonDataMgr.GetStdUnitByID(ht.StdUnitDode);
				if(stdUnit==null)//在海关数据中没有设置该单位
				{
					ORMapping.ORMappingGoatUtil.delete(entProduct);
					throw new Exception("该产品的计量单位不存在,需要更新单位表并重新处理该报文");
				}
 
				// Unit type "2" is treated as weight and anything else as quantity. One pair of HS
				// unit fields is filled and the other cleared, and CountByQuantity records which.
				// ProcessDeclarePass later uses that flag to choose its ratio.
				if(stdUnit.StdUnitType=="2")//重量
				{
					entProduct.HSUnitQuantityID="";
					entProduct.HSUnitQuantityName="";
					entProduct.HSUnitWeightID=stdUnit.StdUnitCode;
					entProduct.HSUnitWeightName=stdUnit.StdUnitCName;   
					entProduct.CountByQuantity=false;
				}
				else//数量
				{
					entProduct.HSUnitQuantityID=stdUnit.StdUnitCode;
					entProduct.HSUnitQuantityName=stdUnit.StdUnitCName;
					entProduct.HSUnitWeightID="";
					entProduct.HSUnitWeightName="";
					entProduct.CountByQuantity=true;
				}
				
				// Both ratios start at 1, so pass amounts convert one to one until the product is
				// changed elsewhere.
				entProduct.RatioToHSUnitQuantity=1;
				entProduct.RatioToHSUnitWeight=1;
	 
				// One of these two copies is empty, because the branch above cleared that HS name.
				entProduct.EntUnitQuantityName=entProduct.HSUnitQuantityName;
				entProduct.EntUnitWeightName=entProduct.HSUnitWeightName;
				entProduct.DelFlag=0;
				EntProductMgr mgr=new EntProductMgr();

				mgr.SaveEntProduct(entProduct);
			}

			//处理并落地企业产品辅助信息
			//先删除原有的企业产品辅助信息。
			ArrayList infosE=new ArrayList();
			// Existing sub items for this enterprise and CIQ code are deleted, then the message's
			// sub items are saved, so the stored set ends up as the message's list. No sub items
			// in the message leaves none stored. None of this runs in a transaction.
			infosE.Add(GetEntProductFieldInfo(node,"TechRegCode"));
			infosE.Add(GetEntProductFieldInfo(node,"ProductCIQCode"));
			ArrayList entitems=ORMapping.ORMappingGoatUtil.find("SELECT FROM TORVEVIA.BusinessRule.CommonData.EntProductSub where EnterpriseCode=? and ProductCiqCode=?",infosE,1);
			if(entitems!=null)
			{
				foreach(EntProductSub item in entitems)
					ORMapping.ORMappingGoatUtil.delete(item,1);
			}
			EntProductSub entproductsub=null;

//			<OBJ_EnterpriseProductInfoSub>
//			<EnterpriseProductInfoSub>
//			<ProdName>construction</ProdName>
//			<ProdModel>construction</ProdModel>
//			</EnterpriseProductInfoSub>
//			</OBJ_EnterpriseProductInfoSub>
			XmlNodeList subnodes=node.SelectNodes("OBJ_EnterpriseProductInfoSub/EnterpriseProductInfoSub");
			if(subnodes.Count>0)
			{
				foreach(XmlNode item in subnodes)
				{
					entproductsub=new EntProductSub();
					// Each sub item gets its own GUID and takes its enterprise and CIQ code from
					// the parent product node, not from the sub item.
					entproductsub.EntProductSubId=Guid.NewGuid().ToString("N");
					entproductsub.EnterpriseCode=GetEntProductFieldInfo(node,"TechRegCode");
					entproductsub.ProductCiqCode=GetEntProductFieldInfo(node,"ProductCIQCode");
					entproductsub.ProdName=GetEntProductFieldInfo(item,"ProdName");
					entproductsub.ProdModel=GetEntProductFieldInfo(item,"ProdModel");
					ORMapping.ORMappingGoatUtil.save(entproductsub,1);
				}
			}
		}


		//用于企业下发产品数据时用
		static string GetEntProductFieldInfo(XmlNode nodeProduct,string strFieldName)
		{
			// The path is relative to nodeProduct, and the first match wins. The text is returned
			// untrimmed, so callers trim where they need to.
			XmlNode node=nodeProduct.SelectSingleNode(strFieldName);
			if(node==null)
				throw new XRMappingException("报文中缺少\""+strFieldName+"\"节点");
			return node.InnerText;
		}


		/// <summary>
		/// Loads an assembly file from the configured base directory, creates an instance of a
		/// fixed type in it, and invokes the named method with the XML document as its only
		/// argument. A missing file and each failing step raise a new Exception that carries the
		/// original exception's full text.
		/// </summary>
		static void WoodProcess(string strMethodName, XmlDocument xmlDoc)
		{
			string  strDllFile=ORMapping.Utils.AppConfigurationSettings.BaseDirectory+"Heroic.TempAnalyse.NineTowns2.dll";
			if(!File.Exists(strDllFile))
				throw new Exception("不存在木质包装处理模块,无法处理除害处理申请审核回执");
			Assembly assembly=null;
			try
			{
				assembly=Assembly.LoadFrom(strDllFile);
			}
			catch(Exception ex)
			{
				throw new Exception("加载木质包装处理模块错误,"+ex.ToString());
			}
			object obj;
			try
			{
				obj=assembly.CreateInstance("Heroic.TempAnalyse.NineTowns2.Frameworks.InterfaceMP1.lwq.IMessagePumpCb_1");
			}
			catch(Exception ex)
			{
				throw new Exception("生成木质包装处理对象时错误,"+ex.ToString());
			}
			Type type=assembly.GetType("Heroic.TempAnalyse.NineTowns2.Frameworks.InterfaceMP1.lwq.IMessagePumpCb_1");
			// The method is looked up by name only. Reflection throws AmbiguousMatchException if
			// the type has several public methods with that name.
			MethodInfo method=type.GetMethod(strMethodName);

			if(method==null)
				throw new Exception("木质包装处理模块中不存在"+strMethodName+"方法");

			try
			{
				// Invoke wraps an exception thrown by the target in TargetInvocationException, so
				// the text added below includes the inner exception.
				method.Invoke(obj,new object[]{xmlDoc});            // 调用方法
			}
			catch(Exception ex)
			{
				throw new Exception("调用木质包装处理方法"+strMethodName+"时发生错误,"+ex.ToString());
			}


		}

		/// <summary>
		/// For each ReComposeBatchCommand item, sets one compose batch detail row to status 1 with
		/// declaration number, reason, time and user, then sets its compose batch to status 1.
		/// ComposeBatchNo holds "batchId:rest". Example: "B01:3" matches ComposeBatchID "B01" and
		/// ComposeNO "B01:3". The Status&lt;&gt;1 conditions leave rows already at 1 unchanged, so
		/// a repeated message updates nothing further.
		/// </summary>
		static void ReComposeCommandProcess(XmlDocument xmlDoc, OleDbTransaction transaction)
		{
			OleDbCommand cmd=transaction.Connection.CreateCommand();
			cmd.Transaction=transaction;
			string strSql1="update T_P_ComposeBatchDetail set Status=?,ReDeclareNo=?,ReComposeReason=?,ReComposeTime=?,ReComposeUser=?";
			string strSql2=" where EnterpriseCode=? and ComposeBatchID=? and ComposeNO=? and Status<>?";
			string strdeclearno,strComposeNo,strReComposeBatchReason,strUser,strtechRegCode;
			string[] strOldcomposeno=null;
			DateTime dtOperate=DateTime.MinValue;
			XmlNodeList nodes=xmlDoc.SelectNodes("ES/ReComposeBatchCommand");
			foreach(XmlNode item in nodes)
			{
				try
				{
					strdeclearno=item.SelectSingleNode("DeclearNo").InnerText;
					strComposeNo=item.SelectSingleNode("ComposeBatchNo").InnerText;
					// A value without a colon splits into a single part and is rejected. An empty
					// item list makes the method do nothing.
					strOldcomposeno=strComposeNo.Split(':');
					if(strOldcomposeno==null || strOldcomposeno.Length<=1)
						throw new XRMappingException("报文格式错误,货物序号(ComposeBatchNo)不正确"+strComposeNo);
					strtechRegCode=item.SelectSingleNode("TechRegCode").InnerText;
					strReComposeBatchReason=item.SelectSingleNode("ReComposeBatchReason").InnerText;
					strUser=item.SelectSingleNode("OperateUserName").InnerText;
					cmd.CommandText=strSql1+strSql2;
				}
				catch(NullReferenceException)
				{
					throw new XRMappingException("报文格式错误,有些节点不存在");
				}
				try
				{
					// DateTime.Parse follows the current culture; a missing node and unparseable
					// text get separate messages.
					dtOperate=DateTime.Parse(item.SelectSingleNode("OperateTime").InnerText);
				}
				catch(NullReferenceException)
				{
					throw new XRMappingException("报文格式错误,节点OperateTime不存在");
				}
				catch 
				{
					throw new XRMappingException("报文格式错误,节点OperateTime的内容不是时间字符串");
				}
				// Nine parameters, in "?" order across strSql1 and strSql2: five SET values, then
				// four WHERE values.
				SetParam(cmd,1,DbType.Int32);
				SetParam(cmd,strdeclearno,DbType.String);
				SetParam(cmd,strReComposeBatchReason,DbType.String);
				SetParam(cmd,dtOperate,DbType.DateTime);
				SetParam(cmd,strUser,DbType.String);
				SetParam(cmd,strtechRegCode,DbType.String);
				SetParam(cmd,strOldcomposeno[0],DbType.String);
				SetParam(cmd,strComposeNo,DbType.String);
				SetParam(cmd,1,DbType.Int32);
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
				// The same command, still on the transaction, is reused with fresh parameters for
				// the batch header.
				string strBatchSql1="update T_P_ComposeBatch set Status=?";
				string strBatchSql2=" where EnterpriseCode=? and ComposeBatchID=? and Status<>?";
				SetParam(cmd,1,DbType.Int32);
				SetParam(cmd,strtechRegCode,DbType.String);
				SetParam(cmd,strOldcomposeno[0],DbType.String);
				SetParam(cmd,1,DbType.Int32);
				cmd.CommandText=strBatchSql1+strBatchSql2;
    
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
			}
		}
		/// <summary>
		/// 处理报检放行，不需要映射成出库记录，直接设置生产批的已检验过重量和数量
		/// </summary>
		/// <param name="xmlDoc"></param>
		/// <param name="transaction"></param>
		static void ProcessDeclarePass(XmlDocument xmlDoc,OleDbTransaction transaction)
		{
			//处理组批ID
			XmlNode node=xmlDoc.SelectSingleNode("ES/DeclarePass");
			if(node==null)
				throw new XRMappingException("报文格式错误,缺少DeclarePass节点");
			// This receive time uses the current culture's default format, not the fixed format
			// used for control forms.
			XmlNode nodeDate=xmlDoc.CreateElement("接收日期");
			nodeDate.InnerText=DateTime.Now.ToString();
			node.AppendChild(nodeDate);
			XmlNode nodecomposebatch=xmlDoc.CreateElement("ComposeBatchNo");
			nodecomposebatch.InnerText="";
			string[] composebatchids=null;
			XmlNodeList nodelist=node.SelectNodes("OBJ_DeclarePassDetail/DeclarePassDetail");
			// Only the first detail is read before the loop breaks. Example: "B01:3" gives "B01".
			// With no details, ComposeBatchNo stays empty.
			foreach(XmlNode item in nodelist)
			{
				composebatchids=item.SelectSingleNode("ComposeBatchNo").InnerText.Split(':');
				nodecomposebatch.InnerText=composebatchids[0];
				break;
			}
			node.AppendChild(nodecomposebatch);
			//先保存报检放行指令
			ProcessXML pXmlData=new ProcessXML();
			pXmlData.XmlToDatabase("报检放行映射.xml",xmlDoc,transaction);

			Configuration conf=new Configuration(); 
			ORMapping.IObjectBroker broker=conf.openBroke(); 
			broker.beginTransaction();
			try
			{
				// A single StorageAdjust instance has its fields set again and is inserted once
				// per detail.
				StorageAdjust storageadjust=new StorageAdjust();
				storageadjust.EnterpriseCode=node.SelectSingleNode("TechRegCode").InnerText;

				foreach(XmlNode item in nodelist)
				{
					//更新生产批信息Storageamount
					ProductBatch  pb=ProductBatchMgr.GetProductBatchByID(item.SelectSingleNode("ProductBatchNo").InnerText,storageadjust.EnterpriseCode,1);

					if(pb==null)
						throw new XRMappingException("报文中的生产批(批号:"+item.SelectSingleNode("ProductBatchNo").InnerText+")不存在");

					//切割组批ID
					composebatchids=item.SelectSingleNode("ComposeBatchNo").InnerText.Split(':');
					storageadjust.ExportComposeBatchID=composebatchids[0];
        
					// The product lookup runs on the caller's transaction. Its reader is closed in
					// the finally block even when the detail is skipped with continue.
					OleDbCommand cmd=transaction.Connection.CreateCommand();
					cmd.Transaction=transaction;
					cmd.CommandText="select CountByQuantity,RatioToHSUnitWeight,RatioToHSUnitQuantity from T_Base_EntProduct where EnterpriseCode=? and EntProductId=?";
					SetParam(cmd,pb.EnterpriseCode,DbType.String);
					SetParam(cmd,pb.EntProductId,DbType.String);
					OleDbDataReader dr=cmd.ExecuteReader();
					double ratio;
					try
					{
						if(dr.Read())
						{
							if(dr["CountByQuantity"]==DBNull.Value)
								throw new Exception("企业(组织机构代码:"+pb.EnterpriseCode+")的产品(企业产品代码:"+pb.EntProductId+")的CountByQuantity字段为空");  
							// CountByQuantity selects the quantity ratio, otherwise the weight
							// ratio. The column value is cast directly to double.
							if((bool)dr["CountByQuantity"])
							{
								if (dr["RatioToHSUnitQuantity"]==DBNull.Value) 
									throw new Exception("企业(组织机构代码:"+pb.EnterpriseCode+")的产品(企业产品代码:"+pb.EntProductId+")的RatioToHSUnitQuantity字段为空");  
								ratio=(double)dr["RatioToHSUnitQuantity"];
							}
							else
							{
								if (dr["RatioToHSUnitWeight"]==DBNull.Value) 
									throw new Exception("企业(组织机构代码:"+pb.EnterpriseCode+")的产品(企业产品代码:"+pb.EntProductId+")的RatioToHSUnitWeight字段为空");
								ratio=(double)dr["RatioToHSUnitWeight"];
							}
						}
						else continue;//产品不存在
					}
					finally
					{
						dr.Close();
					}

					//更新出库备份表信息
					storageadjust.ProductBatchID=item.SelectSingleNode("ProductBatchNo").InnerText;
					storageadjust.OperateTime=DateTime.Now;
					storageadjust.OtherOutputReason="";
					// PassAmount is used unless it parses to 0; then PassWeight is used instead.
					// Example: PassAmount "0" and PassWeight "12.5" give 12.5.
					storageadjust.CIQPassedQuantity=decimal.Parse(item.SelectSingleNode("PassAmount").InnerText);
					if(storageadjust.CIQPassedQuantity==0)
						storageadjust.CIQPassedQuantity=decimal.Parse(item.SelectSingleNode("PassWeight").InnerText);

					// Previous and new storage are both the batch's current StorageAmount, so the
					// adjustment records no stock change.
					storageadjust.PreStorage=pb.StorageAmount;
					storageadjust.NewStorage=pb.StorageAmount;
					
					pb.PassedAmount+=storageadjust.CIQPassedQuantity;//用海关报文中的

					// The ratio applies to the cumulative amount. Example: PassedAmount 10, a pass
					// of 5 and a ratio of 2 give PassedAmount 15 and HSPassedAmount 30.
					pb.HSPassedAmount=(decimal)ratio*pb.PassedAmount;

					
					broker.insert(storageadjust,1);
					broker.update(pb,1);
				}
                // The broker commits before the caller's transaction does, so its inserts and
                // updates do not depend on the caller's later commit.
                broker.commit();
			}
			catch(Exception ex)
			{
				// This undoes only broker work; the mapped notice is rolled back by the caller
				// when the rethrown exception reaches it.
				broker.rollback();
				throw ex;
			}
		}
		/// <summary>
		/// Returns a child node's text converted to the given type. Example: "12" with typeof(int)
		/// gives a boxed 12. A missing child throws XRMappingException; a failed conversion throws
		/// an Exception naming the parent, the child, the type and the raw text.
		/// </summary>
		static object GetNode(XmlNode nodeParent,string strChildName,Type type)
		{
			XmlNode node=nodeParent.SelectSingleNode(strChildName);
			if(node==null)
				throw new XRMappingException("报文格式错误,"+nodeParent.Name+"节点下不存在"+strChildName+"节点");
			try
			{
				return Convert.ChangeType(node.InnerText,type);
			}
			catch
			{
				throw new Exception("报文格式错误,"+nodeParent.Name+"节点下的"+strChildName+"节点格式错误,不是"+type.ToString()+"类型,报文中该节点内容是:\""+node.InnerText+"\"");
			}
		}

	}
}
