/*
 * Moves message content into database tables. XmlToDatabase loads a mapping file from the start
 * folder and, for every node matched by a Table's Node path, builds positional update and insert
 * statements from that table's Column elements. AddParams fills the "?" values, and GetNodeText
 * reads each child node, throwing XRMappingException when one is missing. GenerateEntForm instead
 * builds EntCtrlItemForm objects and saves each one through ORMappingGoatUtil.save, not through a
 * caller's transaction.
 */
using System;
using System.Data;
using System.Xml;

namespace TORVEVIA.CommonComonents.XRMapping
{
	public class ProcessXML
	{
		/// <summary>
		/// 按映射文件把报文节点写入数据库表：有主键列的按主键存在则更新，否则插入
		/// </summary>
		/// <param name="mappingFile">起始目录下的映射文件名</param>
		/// <param name="doc">报文</param>
		/// <param name="transaction">写入所用的事务</param>
		public void XmlToDatabase(string mappingFile,XmlDocument doc,IDbTransaction transaction)
		{
			XmlDocument mapping=new XmlDocument();
			mapping.Load(ORMapping.Utils.AppConfigurationSettings.BaseDirectory+mappingFile);
			// <Table Node="ES/X" Name="表名"><Column Node="子节点" Name="列名" Type="DateTime" Key="true"/></Table>
			foreach(XmlElement table in mapping.SelectNodes("Mapping/Table"))
			{
				foreach(XmlNode item in doc.SelectNodes(table.GetAttribute("Node")))
				{
					// Every command runs in the caller's transaction and nothing is committed
					// here, so the caller decides whether all written rows are kept or rolled back
					// together.
					IDbCommand cmd=transaction.Connection.CreateCommand();
					cmd.Transaction=transaction;
					string columns="",marks="",sets="",where="";
					foreach(XmlElement column in table.SelectNodes("Column"))
					{
						columns+=(columns==""?"":",")+column.GetAttribute("Name");
						// There is one "?" per column, in the same order as columns, which is the
						// order AddParams adds values when key is null.
						marks+=(marks==""?"?":",?");
						// A column is a key only when Key is exactly "true"; a table with no key
						// column skips the update and always inserts.
						if(column.GetAttribute("Key")=="true")
							where+=(where==""?" where ":" and ")+column.GetAttribute("Name")+"=?";
						else
							sets+=(sets==""?"":",")+column.GetAttribute("Name")+"=?";
					}
					// 先按主键更新，没有更新到行时插入
					int rows=0;
					if(where!="")
					{
						// Non-key values go first and key values last, matching "set a=?,b=? where
						// k=?", because the "?" markers are bound by position.
						AddParams(cmd,item,table,"false");
						AddParams(cmd,item,table,"true");
						cmd.CommandText="update "+table.GetAttribute("Name")+" set "+sets+where;
						rows=cmd.ExecuteNonQuery();
						// The parameters are cleared so the insert below can reuse this command
						// with its own full parameter list.
						cmd.Parameters.Clear();
					}
					// rows stays 0 both when the table has no keys and when no row matched; for
					// example, a new key updates 0 rows and falls through to the insert.
					if(rows==0)
					{
						AddParams(cmd,item,table,null);
						cmd.CommandText="insert into "+table.GetAttribute("Name")+" ("+columns+") values ("+marks+")";
						cmd.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// 按报文中的质控表单生成企业质控表单（另开连接写入，不读尚未提交的质控表单）
		/// </summary>
		public void GenerateEntForm(XmlNode root)
		{
			foreach(XmlNode item in root.SelectNodes("CtrlItemForm"))
			{
				EntCtrlItemForm form=new EntCtrlItemForm();
				form.EnterpriseCode=GetNodeText(item,"TechRegCode");
				form.CtrlItemFormCode=GetNodeText(item,"CtrlItemFormCode");
				form.CtrlItemFormName=GetNodeText(item,"CtrlItemFormName");
				form.ProductCiqCode=GetNodeText(item,"ProductCIQCode");
				// DateTime.Parse uses the current culture and throws FormatException on text it
				// cannot read, which stops the loop for the remaining forms.
				form.ReceiveDate=DateTime.Parse(GetNodeText(item,"接收日期"));
				form.IsValid=true;
				ORMapping.ORMappingGoatUtil.save(form,1);
			}
		}

		/// <summary>
		/// 按映射的列加参数：key为"true"只加主键列，"false"只加非主键列，null加全部列
		/// </summary>
		static void AddParams(IDbCommand cmd,XmlNode item,XmlElement table,string key)
		{
			foreach(XmlElement column in table.SelectNodes("Column"))
			{
				// A column is skipped when a filter is given and its key status differs from it;
				// for example, key "false" keeps only columns whose Key is not "true".
				if((key!=null)&&((column.GetAttribute("Key")=="true")!=(key=="true")))
					continue;
				IDbDataParameter param=cmd.CreateParameter();
				string text=GetNodeText(item,column.GetAttribute("Node"));
				// Type names a System type without the prefix, so Type="DateTime" resolves to
				// System.DateTime; without Type, the raw text is bound as a string.
				if(column.GetAttribute("Type")!="")
					param.Value=Convert.ChangeType(text,Type.GetType("System."+column.GetAttribute("Type")));
				else
					param.Value=text;
				cmd.Parameters.Add(param);
			}
		}

		static string GetNodeText(XmlNode parent,string name)
		{
			XmlNode node=parent.SelectSingleNode(name);
			// A missing node aborts the whole call by exception instead of binding an empty value.
			if(node==null)
				throw new XRMappingException("报文中缺少\""+name+"\"节点");
			return node.InnerText;
		}
	}
}
