// Stand-in for the O/R mapper's object access (ORMappingGoatUtil: find, save, delete). A class maps to
// its table and key columns by ORMapping.xml of the start folder, a property to the column of its name;
// the SQL runs through the OLE DB stand-in with "?" parameters. The trailing int is accepted as given.
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using ORMapping.Accesslayer.DataProvider;
using ORMapping.Utils;

namespace ORMapping
{
	public class ORMappingGoatUtil
	{
		/// <summary>
		/// 按OQL（SELECT FROM 类全名 where 条件）查询，返回该类的对象列表
		/// </summary>
		public static ArrayList find(string oql,ArrayList args,int flag)
		{
			Match m=Regex.Match(oql,@"^\s*SELECT\s+FROM\s+(\S+)(.*)$",RegexOptions.IgnoreCase|RegexOptions.Singleline);
			Type type=null;
			foreach(Assembly ass in AppDomain.CurrentDomain.GetAssemblies())
			{
				type=ass.GetType(m.Groups[1].Value);
				if(type!=null)
					break;
			}
			ArrayList list=new ArrayList();
			OleDbConnection connection=Open();
			try
			{
				IDataReader dr=Command(connection,null,"select * from "+Map(type).GetAttribute("Table")+m.Groups[2].Value,args).ExecuteReader();
				while(dr.Read())
				{
					object obj=Activator.CreateInstance(type);
					for(int i=0;i<dr.FieldCount;i++)
					{
						// 属性名即列名，空值保留默认值
						PropertyInfo pi=type.GetProperty(dr.GetName(i));
						if((pi!=null)&&(!dr.IsDBNull(i)))
							pi.SetValue(obj,Convert.ChangeType(dr.GetValue(i),pi.PropertyType),null);
					}
					list.Add(obj);
				}
				dr.Close();
			}
			finally
			{
				connection.Close();
			}
			return list;
		}

		/// <summary>
		/// 保存对象：按主键存在则更新，否则插入
		/// </summary>
		public static void save(object obj,int flag)
		{
			OleDbConnection connection=Open();
			try
			{
				ArrayList keys=Values(obj,true);
				if(Convert.ToInt32(Command(connection,null,"select count(*) from "+Map(obj.GetType()).GetAttribute("Table")+Where(obj),keys).ExecuteScalar())>0)
					Update(connection,null,obj);
				else
					Insert(connection,null,obj);
			}
			finally
			{
				connection.Close();
			}
		}

		public static void delete(object obj)
		{
			delete(obj,0);
		}

		/// <summary>
		/// 按主键删除对象
		/// </summary>
		public static void delete(object obj,int flag)
		{
			OleDbConnection connection=Open();
			try
			{
				Command(connection,null,"delete from "+Map(obj.GetType()).GetAttribute("Table")+Where(obj),Values(obj,true)).ExecuteNonQuery();
			}
			finally
			{
				connection.Close();
			}
		}

		internal static void Insert(OleDbConnection connection,OleDbTransaction transaction,object obj)
		{
			string columns="",marks="";
			ArrayList values=new ArrayList();
			foreach(PropertyInfo pi in obj.GetType().GetProperties())
			{
				columns+=(columns==""?"":",")+pi.Name;
				marks+=(marks==""?"?":",?");
				values.Add(pi.GetValue(obj,null));
			}
			Command(connection,transaction,"insert into "+Map(obj.GetType()).GetAttribute("Table")+" ("+columns+") values ("+marks+")",values).ExecuteNonQuery();
		}

		internal static void Update(OleDbConnection connection,OleDbTransaction transaction,object obj)
		{
			string sets="";
			ArrayList values=Values(obj,false);
			foreach(PropertyInfo pi in obj.GetType().GetProperties())
			{
				if(!IsKey(obj,pi.Name))
					sets+=(sets==""?"":",")+pi.Name+"=?";
			}
			values.AddRange(Values(obj,true));
			Command(connection,transaction,"update "+Map(obj.GetType()).GetAttribute("Table")+" set "+sets+Where(obj),values).ExecuteNonQuery();
		}

		internal static OleDbConnection Open()
		{
			OleDbConnection connection=(OleDbConnection)DataProviderFactory.createInstance().getNewConnection();
			connection.Open();
			return connection;
		}

		static IDbCommand Command(OleDbConnection connection,OleDbTransaction transaction,string sql,ArrayList args)
		{
			OleDbCommand cmd=connection.CreateCommand();
			cmd.Transaction=transaction;
			cmd.CommandText=sql;
			foreach(object arg in args)
			{
				IDbDataParameter param=cmd.CreateParameter();
				param.Value=(arg==null)?DBNull.Value:arg;
				cmd.Parameters.Add(param);
			}
			return cmd;
		}

		/// <summary>
		/// ORMapping.xml中该类的映射（表名Table，主键列Key，逗号分隔）
		/// </summary>
		static XmlElement Map(Type type)
		{
			XmlDocument doc=new XmlDocument();
			doc.Load(AppConfigurationSettings.BaseDirectory+"ORMapping.xml");
			return (XmlElement)doc.SelectSingleNode("ORMapping/Class[@Name='"+type.FullName+"']");
		}

		static bool IsKey(object obj,string name)
		{
			return Array.IndexOf(Map(obj.GetType()).GetAttribute("Key").Split(','),name)>=0;
		}

		static string Where(object obj)
		{
			return " where "+string.Join("=? and ",Map(obj.GetType()).GetAttribute("Key").Split(','))+"=?";
		}

		/// <summary>
		/// 主键列（key为true）或非主键列（key为false）的属性值，按声明顺序
		/// </summary>
		static ArrayList Values(object obj,bool key)
		{
			ArrayList values=new ArrayList();
			if(key)
			{
				foreach(string name in Map(obj.GetType()).GetAttribute("Key").Split(','))
					values.Add(obj.GetType().GetProperty(name).GetValue(obj,null));
			}
			else
			{
				foreach(PropertyInfo pi in obj.GetType().GetProperties())
				{
					if(!IsKey(obj,pi.Name))
						values.Add(pi.GetValue(obj,null));
				}
			}
			return values;
		}
	}
}
