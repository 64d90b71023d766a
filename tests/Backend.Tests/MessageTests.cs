/*
 * Drives Processor.ProcessDownloadedData once per message topic against a MySQL database and
 * checks the rows it leaves and the files it writes. Every test first calls Reset, which deletes
 * enterprise MT data and MT-prefixed codes and then runs that test's seed SQL. X and its wrappers
 * (Form, Sub, Record, Props, Dictate, Pass, Detail) build the item XML. Run wraps that XML in an
 * ES root and calls the processor. Rows flattens the query results into one comparable string, and
 * Sent reports the files an action added to a folder under Screens.Bin.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MySqlConnector;
using TORVEVIA.AppComponents.DownloadProcess;
using TORVEVIA.CommonComonents.XRMapping;
using TORVEVIA.Framework.InterfaceMP1;
using Xunit;

namespace Backend.Tests
{
	/// <summary>
	/// Each downloaded message topic through Processor.ProcessDownloadedData as the message pump calls it.
	/// Every test works on enterprise MT and codes starting with MT, cleaned before it seeds its rows.
	/// </summary>
	public class MessageTests
	{
		/// <summary>
		/// Every table here is cleared by Reset with EnterpriseCode='MT', so a table a new test
		/// touches must be added here or its rows survive into later runs.
		/// </summary>
		static readonly string[] Tables = { "T_Base_Enterprise", "T_Base_EntProduct", "T_Base_EntProductSub", "T_Base_EntProductSuperviseInfo",
			"T_MM_EntCtrlItemForm", "T_MM_RecordEntForm", "T_P_ProductBatch", "T_P_ReformNotice", "T_P_StorageAdjust",
			"T_P_ComposeBatch", "T_P_ComposeBatchDetail", "T_P_DeclarePass" };

		/// <summary>
		/// An empty pump implementation. Passing it instead of null is what the tests use to switch
		/// the written file's Target header from the client target to the server target.
		/// </summary>
		class Pump : IMessagePump_1
		{
		}

		/// <summary>
		/// Builds the connection string from the environment variable if it is set, otherwise from
		/// the ConnectionString= line of settings.ini. First throws if the file has no such line.
		/// </summary>
		static string Connection()
		{
			// Substring(17) drops exactly the 17 characters of "ConnectionString=", keeping only
			// the value.
			string value = Environment.GetEnvironmentVariable("BACKEND_CONNECTIONSTRING")
				?? File.ReadAllLines(Screens.Bin + "settings.ini").First(l => l.StartsWith("ConnectionString=")).Substring(17);
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = value;
			// Strips any Provider key so only the remaining keys reach MySqlConnection.
			builder.Remove("Provider");
			return builder.ConnectionString;
		}

		/// <summary>
		/// Opens a fresh connection per call and returns every row of the result as an object
		/// array. Batches of delete or insert statements return an empty list.
		/// </summary>
		static List<object[]> Query(string sql)
		{
			List<object[]> rows = new List<object[]>();
			using (MySqlConnection connection = new MySqlConnection(Connection()))
			{
				connection.Open();
				// The command text may hold several statements separated by semicolons, as Reset
				// sends them all in one call.
				using (MySqlDataReader reader = new MySqlCommand(sql, connection).ExecuteReader())
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						reader.GetValues(row);
						rows.Add(row);
					}
			}
			return rows;
		}

		/// <summary>
		/// Deletes every row of enterprise MT and every MT code, then runs the seed statements.
		/// </summary>
		static void Reset(string seed = "")
		{
			// The deletes run before the seed in the same batch, so the seed inserts into emptied
			// tables. The seed is appended with no separator and must therefore consist of
			// complete statements.
			Query("delete from T_Base_HSCode where HSCode like 'MT%'; delete from T_Base_StdUnit where StdUnitCode like 'MT%';"
				+ "delete from T_Base_CIQVSHS where CIQCode like 'MT%'; delete from T_CIQ_CtrlItemForm where CtrlItemFormCode like 'MT%';"
				+ string.Concat(Tables.Select(t => "delete from " + t + " where EnterpriseCode='MT';")) + seed);
		}

		/// <summary>
		/// The rows as "a|b;c|d": decimals without trailing zeros, booleans as 1/0, NULL as null.
		/// </summary>
		static string Rows(string sql)
		{
			// Normalises values so expectations are culture-independent: a decimal 20.50 becomes
			// "20.5" and 100.0000 becomes "100", and a result with no rows gives "". Comparisons
			// such as abs(...)<60 come back as numbers, so they read "1" or "0".
			return string.Join(";", Query(sql).Select(r => string.Join("|", r.Select(v =>
				v is DBNull ? "null" : v is bool ? ((bool)v ? "1" : "0") : v is decimal ? ((decimal)v).ToString("0.####", CultureInfo.InvariantCulture)
				: Convert.ToString(v, CultureInfo.InvariantCulture)))));
		}

		/// <summary>
		/// An element with child elements from name/text pairs.
		/// </summary>
		static string X(string name, params string[] pairs)
		{
			// Child text is inserted unescaped, which lets a pair's value be another X result, as
			// Sub and Detail are nested. For example, X("A","B","c") gives <A><B>c</B></A>. An odd
			// number of pairs throws on pairs[i + 1].
			StringBuilder sb = new StringBuilder("<" + name + ">");
			for (int i = 0; i < pairs.Length; i += 2)
				sb.Append("<" + pairs[i] + ">" + pairs[i + 1] + "</" + pairs[i] + ">");
			return sb.Append("</" + name + ">").ToString();
		}

		static bool Run(string topic, string items, string action = "", IMessagePump_1 mp = null)
		{
			// Topics have the form Name;4. The action defaults to "" and the tests pass "D" for
			// deletes. A null mp means no pump.
			byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<ES>" + items + "</ES>");
			return Processor.ProcessDownloadedData(topic, data, mp, action);
		}

		/// <summary>
		/// The files the action wrote into the folder of the start folder, oldest first.
		/// </summary>
		static string[] Sent(string folder, Action action)
		{
			// Creates the folder if needed and snapshots its files first, so only files added by
			// this action are returned. Leftovers from earlier runs are ignored.
			string dir = Directory.CreateDirectory(Screens.Bin + folder).FullName;
			HashSet<string> before = new HashSet<string>(Directory.GetFiles(dir));
			action();
			// If the action throws, the exception propagates and nothing is listed.
			return Directory.GetFiles(dir).Where(f => !before.Contains(f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
		}

		/// <summary>
		/// TechRegCode MT is what puts the resulting rows under EnterpriseCode MT, which the
		/// queries filter on.
		/// </summary>
		static string Form(string code, string name, string ciq)
		{
			return X("CtrlItemForm", "CtrlItemFormCode", code, "CtrlItemFormName", name, "TechRegCode", "MT", "ProductCIQCode", ciq);
		}

		/// <summary>
		/// The last column is 1 when ReceiveDate lies within 60 seconds of now, which tolerates
		/// clock skew between test and server.
		/// </summary>
		const string FormRows = "select CtrlItemFormCode,CtrlItemFormName,EnterpriseCode,ProductCiqCode,abs(timestampdiff(second,ReceiveDate,now()))<60 from T_CIQ_CtrlItemForm where CtrlItemFormCode like 'MT%' order by 1";

		[Fact]
		public void CtrlFormStoresEveryFormAndMakesTheEnterpriseCopies()
		{
			Reset();
			// Both forms go in a single message.
			Assert.True(Run("CtrlForm;4", Form("MTF1", "木材含水率", "MTC1") + Form("MTF2", "除害处理", "MTC2")));

			Assert.Equal("MTF1|木材含水率|MT|MTC1|1;MTF2|除害处理|MT|MTC2|1", Rows(FormRows));
			// A count of 1 shows both forms were stamped with one shared ReceiveDate.
			Assert.Equal("1", Rows("select count(distinct ReceiveDate) from T_CIQ_CtrlItemForm where CtrlItemFormCode like 'MT%'"));
			// Each enterprise copy must carry the same ReceiveDate as its CIQ form, and the test
			// expects IsValid to be 1.
			Assert.Equal("MTF1|木材含水率|MTC1|1|1;MTF2|除害处理|MTC2|1|1", Rows("select CtrlItemFormCode,CtrlItemFormName,ProductCiqCode,IsValid,"
				+ "ReceiveDate=(select c.ReceiveDate from T_CIQ_CtrlItemForm c where c.CtrlItemFormCode=e.CtrlItemFormCode) from T_MM_EntCtrlItemForm e where EnterpriseCode='MT' order by 1"));
		}

		[Fact]
		public void CtrlFormWithAKnownCodeStoresTheFormsAndThenThrows()
		{
			// MTF1 already exists with an old name and date. The test expects it overwritten with
			// the new name and a current ReceiveDate, MTF2 added, and then an exception naming
			// MTF1, with no enterprise copies made.
			Reset("insert into T_CIQ_CtrlItemForm (CtrlItemFormCode,CtrlItemFormName,EnterpriseCode,ProductCiqCode,ReceiveDate) values ('MTF1','旧','MT','MTC1','2020-01-01');");
			Exception ex = Assert.Throws<Exception>(() => Run("CtrlForm;4", Form("MTF1", "木材含水率", "MTC1") + Form("MTF2", "除害处理", "MTC2")));

			Assert.Equal("质控标准重复下发，CtrlItemFormCode为MTF1", ex.Message);
			Assert.Equal("MTF1|木材含水率|MT|MTC1|1;MTF2|除害处理|MT|MTC2|1", Rows(FormRows));
			Assert.Equal("", Rows("select * from T_MM_EntCtrlItemForm where EnterpriseCode='MT'"));
		}

		[Fact]
		public void MessageMissingANodeThrowsNamingItAndStoresNothing()
		{
			Reset();
			// This second form lacks CtrlItemFormName. The test expects the error to name that
			// node and neither form, not even the valid first one, to be stored.
			string missing = X("CtrlItemForm", "CtrlItemFormCode", "MTF2", "TechRegCode", "MT", "ProductCIQCode", "MTC1");
			XRMappingException ex = Assert.Throws<XRMappingException>(() => Run("CtrlForm;4", Form("MTF1", "木材含水率", "MTC1") + missing));

			Assert.Equal("报文中缺少\"CtrlItemFormName\"节点", ex.Message);
			Assert.Equal("", Rows(FormRows));
			Assert.Equal("", Rows("select * from T_MM_EntCtrlItemForm where EnterpriseCode='MT'"));
		}

		[Fact]
		public void EnterpriseInfoIsStoredAndSentToTheClientOrWithAPumpToTheServer()
		{
			Reset();
			// Without a pump, one outbox file is expected with the client Target header. The
			// second call, with a pump, replaces the same enterprise row and writes the server
			// Target instead.
			string[] sent = Sent("outbox", () => Assert.True(Run("EnterpriseInfo;4", X("EnterpriseInfo", "TechRegCode", "MT", "EnterpriseName", "示例木业", "Address", "示例路1号"))));
			Assert.Equal("MT|示例木业|示例路1号", Rows("select * from T_Base_Enterprise where EnterpriseCode='MT'"));
			Assert.StartsWith("Target: iCSPClient\nTopic: EnterpriseInfo\n", File.ReadAllText(Assert.Single(sent)));

			sent = Sent("outbox", () => Assert.True(Run("EnterpriseInfo;4", X("EnterpriseInfo", "TechRegCode", "MT", "EnterpriseName", "新木业", "Address", "新路2号"), "", new Pump())));
			Assert.Equal("MT|新木业|新路2号", Rows("select * from T_Base_Enterprise where EnterpriseCode='MT'"));
			string text = File.ReadAllText(Assert.Single(sent));
			Assert.StartsWith("Target: iCSPServer\nTopic: EnterpriseInfo\n", text);
			Assert.Contains("<EnterpriseName>新木业</EnterpriseName>", text);
		}

		/// <summary>
		/// The HS unit columns are filled for either quantity or weight depending on the unit's
		/// type, as the product tests below show.
		/// </summary>
		const string ProductRows = "select ProductCiqCode,ProductHSCode,ProductName,HSUnitQuantityID,HSUnitQuantityName,HSUnitWeightID,HSUnitWeightName,"
			+ "CountByQuantity,RatioToHSUnitQuantity,RatioToHSUnitWeight,EntUnitQuantityName,EntUnitWeightName,DelFlag from T_Base_EntProduct where EnterpriseCode='MT'";

		/// <summary>
		/// The sub items are nested inside OBJ_EnterpriseProductInfoSub by the caller.
		/// </summary>
		static string Sub(string name, string model)
		{
			return X("EnterpriseProductInfoSub", "ProdName", name, "ProdModel", model);
		}

		[Fact]
		public void EntProductFillsTheHSCodeSetsTheUnitKeepsItsIdAndReplacesTheSubItems()
		{
			// The CIQ code lists MT012000, MT011000 and, last, MT010000 that is not in the HS table.
			Reset("insert into T_Base_StdUnit values ('MTKG','千克','2');"
				+ "insert into T_Base_HSCode values ('MT011000','薪柴','MTKG'),('MT012000','木片','MTKG');"
				+ "insert into T_Base_CIQVSHS values ('MTC1','MT010000'),('MTC1','MT011000'),('MTC1','MT012000');");
			// ProductHSCode and ProdcutName are present but empty, so both must be derived from
			// the CIQ code.
			string[] sent = Sent("outbox", () => Assert.True(Run("EnterpriseProductInfo;4", X("EnterpriseProductInfo", "TechRegCode", "MT", "ProductCIQCode", "MTC1",
				"ProductHSCode", "", "ProdcutName", "", "OBJ_EnterpriseProductInfoSub", Sub("松木柴", "A") + Sub("杉木柴", "B")))));

			// The expected values are MT011000 with its HS name, not the missing MT010000. MTKG
			// has unit type 2, so the weight ID and name are set, CountByQuantity is 0, and
			// EntUnitWeightName takes the unit name.
			Assert.Equal("MTC1|MT011000|薪柴|||MTKG|千克|0|1|1||千克|0", Rows(ProductRows));
			string id = Rows("select EntProductId from T_Base_EntProduct where EnterpriseCode='MT'");
			// The generated product id is 32 lowercase hex characters. It is kept to check that
			// the second message reuses it.
			Assert.Matches("^[0-9a-f]{32}$", id);
			// Ordering by ProdModel descending puts B before A.
			Assert.Equal("MTC1|杉木柴|B;MTC1|松木柴|A", Rows("select ProductCiqCode,ProdName,ProdModel from T_Base_EntProductSub where EnterpriseCode='MT' order by 3 desc"));
			string text = File.ReadAllText(Assert.Single(sent));
			Assert.StartsWith("Target: iCSPClient\nTopic: ProductInfo\n", text);
			Assert.Contains("<ProductHSCode>MT011000</ProductHSCode>", text);

			// Again without HS code and name nodes, through a pump: the same product, the sub items replaced.
			sent = Sent("outbox", () => Assert.True(Run("EnterpriseProductInfo;4", X("EnterpriseProductInfo", "TechRegCode", "MT", "ProductCIQCode", "MTC1",
				"OBJ_EnterpriseProductInfoSub", Sub("柏木柴", "C")), "", new Pump())));

			// The same id and the earlier HS code and name remain when the message omits those
			// nodes.
			Assert.Equal(id + "|MT011000|薪柴", Rows("select EntProductId,ProductHSCode,ProductName from T_Base_EntProduct where EnterpriseCode='MT'"));
			// The two earlier sub items are gone, so sub items are replaced rather than merged.
			Assert.Equal("柏木柴|C", Rows("select ProdName,ProdModel from T_Base_EntProductSub where EnterpriseCode='MT'"));
			Assert.StartsWith("Target: iCSPServer\nTopic: ProductInfo\n", File.ReadAllText(Assert.Single(sent)));
		}

		[Fact]
		public void EntProductWithATenDigitHSCodeFindsItAsEightDotTwoAndCountsByQuantity()
		{
			// The HS table stores this code as eight digits, a dot and two more. Unit type 1 here
			// means a quantity unit.
			Reset("insert into T_Base_StdUnit values ('MTGE','个','1'); insert into T_Base_HSCode values ('MT036000.10','木家具','MTGE');");
			Assert.True(Run("EnterpriseProductInfo;4", X("EnterpriseProductInfo", "TechRegCode", "MT", "ProductCIQCode", "MTC3", "ProductHSCode", "MT03600010", "ProdcutName", "木椅")));

			// The ten-digit code is kept as sent. The quantity columns are filled, CountByQuantity
			// is 1, and EntUnitQuantityName takes the unit name.
			Assert.Equal("MTC3|MT03600010|木椅|MTGE|个|||1|1|1|个||0", Rows(ProductRows));
		}

		[Theory]
		[InlineData("MT999999", "该产品的HS编码不存在,需要更新HS编码表并重新处理该报文")]
		[InlineData("MT99999910", "该产品的HS编码不存在,需要更新HS编码表并重新处理该报文")]
		[InlineData("MT030000", "该产品的计量单位不存在,需要更新单位表并重新处理该报文")]
		public void EntProductWithAnUnknownHSCodeOrUnitIsRemovedAndThrows(string hsCode, string message)
		{
			// MT999999 and MT99999910, which reads as MT999999.10, are absent from the HS table.
			// MT030000 exists, but its unit MTXX has no StdUnit row, which gives the unit error
			// instead.
			Reset("insert into T_Base_HSCode values ('MT030000','无单位','MTXX');");
			// The checks below expect no product row and no outbox file after either error.
			string[] sent = Sent("outbox", () => Assert.Equal(message, Assert.Throws<Exception>(() => Run("EnterpriseProductInfo;4",
				X("EnterpriseProductInfo", "TechRegCode", "MT", "ProductCIQCode", "MTC4", "ProductHSCode", hsCode, "ProdcutName", "未知"))).Message));

			Assert.Equal("", Rows("select * from T_Base_EntProduct where EnterpriseCode='MT'"));
			Assert.Empty(sent);
		}

		[Fact]
		public void ReformNoticesAreStored()
		{
			Reset();
			// Both notices arrive in one message. The dates are compared at minute precision
			// through date_format.
			Assert.True(Run("SPVProductBatchReformNotice;4",
				X("ProductBatchReformNotice", "TechRegCode", "MT", "NoticeNo", "N1", "ProdbatchNo", "PB1", "ReformContent", "含水率超标", "NoticeDate", "2026-01-05 09:30:00")
				+ X("ProductBatchReformNotice", "TechRegCode", "MT", "NoticeNo", "N2", "ProdbatchNo", "PB2", "ReformContent", "标识不全", "NoticeDate", "2026-01-06 10:00:00")));

			Assert.Equal("N1|PB1|含水率超标|2026-01-05 09:30;N2|PB2|标识不全|2026-01-06 10:00",
				Rows("select NoticeNo,ProductBatchID,ReformContent,date_format(NoticeDate,'%Y-%m-%d %H:%i') from T_P_ReformNotice where EnterpriseCode='MT' order by 1"));
		}

		static string Record(string doc, string name, string batch)
		{
			return X("RecordEntForm", "TechRegCode", "MT", "DocID", doc, "DocName", name, "ProdbatchNo", batch);
		}

		[Fact]
		public void RecordFormsAreStored()
		{
			Reset();
			// ProdbatchNo is expected in the ProductBatchID column.
			Assert.True(Run("RecordEntForm;4", Record("R1", "烘干记录", "PB1") + Record("R2", "熏蒸记录", "PB2")));

			Assert.Equal("R1|烘干记录|PB1;R2|熏蒸记录|PB2", Rows("select DocID,DocName,ProductBatchID from T_MM_RecordEntForm where EnterpriseCode='MT' order by 1"));
		}

		static string Props(string ciq)
		{
			return X("EntProductPropertiesInfo", "TechRegCode", "MT", "ProductCIQCode", ciq, "ExmporMonitorFlag", "1");
		}

		const string FlagRows = "select ProductCiqCode,ExmporMonitorFlag from T_Base_EntProductSuperviseInfo where EnterpriseCode='MT' order by 1";

		[Fact]
		public void ProductPropertiesAreUpdatedOrInserted()
		{
			// The seed values are positional: enterprise, CIQ code, flag. MTC1 exists with flag 0
			// and must be updated to 1, while MTC2 has no row and must be inserted.
			Reset("insert into T_Base_EntProductSuperviseInfo values ('MT','MTC1',0);");
			Assert.True(Run("EntProductPropertiesInfo;4", Props("MTC1") + Props("MTC2")));

			Assert.Equal("MTC1|1;MTC2|1", Rows(FlagRows));
		}

		[Fact]
		public void CtrlFormAbolishVoidsTheCIQFormsAndTheEnterpriseFormsOfTheMessage()
		{
			// Three valid forms are seeded in each table, and the message abolishes only MTF1 and
			// MTF2.
			Reset("insert into T_CIQ_CtrlItemForm (CtrlItemFormCode,EnterpriseCode,IsValid) values ('MTF1','MT',1),('MTF2','MT',1),('MTF3','MT',1);"
				+ "insert into T_MM_EntCtrlItemForm (EnterpriseCode,CtrlItemFormCode,IsValid) values ('MT','MTF1',1),('MT','MTF2',1),('MT','MTF3',1);");
			string form = X("CtrlItemForm", "CtrlItemFormCode", "MTF1", "TechRegCode", "MT") + X("CtrlItemForm", "CtrlItemFormCode", "MTF2", "TechRegCode", "MT");
			Assert.True(Run("CtrlFormAbolish;4", form));

			// The same expectation holds for both tables: an AbolishTime near now and IsValid 0
			// for the named forms, and MTF3 untouched with a null AbolishTime.
			string expected = "MTF1|1|0;MTF2|1|0;MTF3|null|1";
			Assert.Equal(expected, Rows("select CtrlItemFormCode,abs(timestampdiff(second,AbolishTime,now()))<60,IsValid from T_CIQ_CtrlItemForm where EnterpriseCode='MT' order by 1"));
			Assert.Equal(expected, Rows("select CtrlItemFormCode,abs(timestampdiff(second,AbolishTime,now()))<60,IsValid from T_MM_EntCtrlItemForm where EnterpriseCode='MT' order by 1"));
		}

		[Fact]
		public void ComposeBatchReceivedIsMarkedAndSentOnToIDecl()
		{
			// The seed is positional into four columns, with ReceivedStatus starting at 0.
			Reset("insert into T_P_ComposeBatch values ('MT','MTB',0,0);");
			// Besides setting ReceivedStatus to 1, one file is expected under the batch's Target
			// header, carrying the batch number as ComposeBatchID and the new status.
			string[] sent = Sent("outbox", () => Assert.True(Run("INSPComposeBatchReceived;4", X("ComposeBatch", "TechRegCode", "MT", "ComposeBatchNo", "MTB"))));

			Assert.Equal("1", Rows("select ReceivedStatus from T_P_ComposeBatch where EnterpriseCode='MT'"));
			string text = File.ReadAllText(Assert.Single(sent));
			Assert.StartsWith("Target: iDecl\nTopic: ComposeBatch\n", text);
			Assert.Contains("<ComposeBatchID>MTB</ComposeBatchID>", text);
			Assert.Contains("<ReceivedStatus>1</ReceivedStatus>", text);
		}

		[Theory]
		[InlineData(-1, 0, "0")]
		[InlineData(-1, 1, "1")]
		[InlineData(-1, 2, "2")]
		[InlineData(1, 0, "3")]
		[InlineData(1, 1, "4")]
		[InlineData(1, 2, "5")]
		[InlineData(0, 2, "第一次生产批预审回执未通过")]
		[InlineData(2, 2, "第一次生产批预审回执异常")]
		[InlineData(null, 2, "生产批不存在")]
		public void PreauditConfirmMovesAudiFlagByTheTableOrThrows(int? stored, int reply, string expected)
		{
			// A null stored value seeds no batch at all. Each case traces through the table:
			// stored -1 gives the reply itself (0 to 2), stored 1 gives reply plus 3 (for example,
			// reply 2 gives 5), and stored 0, stored 2 or a missing batch throw.
			Reset(stored == null ? "" : "insert into T_P_ProductBatch (EnterpriseCode,ProductBatchID,AudiFlag) values ('MT','PB1'," + stored + ");");
			Func<bool> run = () => Run("SPVPbatchPreauditConfirm;4", X("PbatchPreauditConfirm", "TechRegCode", "MT", "ProdbatchNo", "PB1", "AudiFlag", reply.ToString()));

			// A numeric expected value means AudiFlag moves to it. Any other value is the
			// exception message.
			bool moves = int.TryParse(expected, out int flag);
			if (moves)
				Assert.True(run());
			else
				Assert.Equal(expected, Assert.Throws<XRMappingException>(() => run()).Message);
			// After a throw, AudiFlag must be unchanged. For the missing batch, Convert.ToString
			// of a null int? is "", which matches the empty result.
			Assert.Equal(moves ? expected : Convert.ToString(stored), Rows("select AudiFlag from T_P_ProductBatch where EnterpriseCode='MT'"));
		}

		static string Dictate(string no, string reason, string time)
		{
			// ComposeBatchNo has the form batch:detail, as in the seeded ComposeNO values.
			return X("ReComposeBatchCommand", "DeclearNo", "D100", "ComposeBatchNo", no, "TechRegCode", "MT", "ReComposeBatchReason", reason,
				"OperateUserName", "张三", "OperateTime", time);
		}

		const string DictateSeed = "insert into T_P_ComposeBatch values ('MT','MTB',0,0);"
			+ "insert into T_P_ComposeBatchDetail (EnterpriseCode,ComposeBatchID,ComposeNO,Status) values ('MT','MTB','MTB:1',0),('MT','MTB','MTB:2',0),('MT','MTB','MTB:3',0);";

		const string DetailRows = "select ComposeNO,Status,ReDeclareNo,ReComposeReason,date_format(ReComposeTime,'%Y-%m-%d %H:%i'),ReComposeUser from T_P_ComposeBatchDetail where EnterpriseCode='MT' order by 1";

		[Fact]
		public void ComposeBatchDictateMarksTheNamedDetailsAndTheirBatch()
		{
			Reset(DictateSeed);
			// Only the two named details must be marked with the declaration number, reason, time
			// and user. MTB:3 stays untouched and the batch Status becomes 1.
			Assert.True(Run("INSPComposeBatchDictate;4", Dictate("MTB:1", "数量不符", "2026-01-07 14:00:00") + Dictate("MTB:2", "品名不符", "2026-01-07 14:05:00")));

			Assert.Equal("MTB:1|1|D100|数量不符|2026-01-07 14:00|张三;MTB:2|1|D100|品名不符|2026-01-07 14:05|张三;MTB:3|0|null|null|null|null", Rows(DetailRows));
			Assert.Equal("1", Rows("select Status from T_P_ComposeBatch where EnterpriseCode='MT'"));
		}

		[Fact]
		public void ComposeBatchNoWithoutAColonThrowsAndChangesNothing()
		{
			Reset(DictateSeed);
			// The first item is valid and the second has no colon. The test expects the error to
			// name MTB and no detail or batch to change, not even MTB:1.
			XRMappingException ex = Assert.Throws<XRMappingException>(() => Run("INSPComposeBatchDictate;4",
				Dictate("MTB:1", "数量不符", "2026-01-07 14:00:00") + Dictate("MTB", "品名不符", "2026-01-07 14:05:00")));

			Assert.Equal("报文格式错误,货物序号(ComposeBatchNo)不正确MTB", ex.Message);
			Assert.Equal("MTB:1|0|null|null|null|null;MTB:2|0|null|null|null|null;MTB:3|0|null|null|null|null", Rows(DetailRows));
			Assert.Equal("0", Rows("select Status from T_P_ComposeBatch where EnterpriseCode='MT'"));
		}

		// Product P1 counts by quantity (ratio 2), P2 by weight (ratio 0.5).
		const string PassSeed = "insert into T_Base_EntProduct (EntProductId,EnterpriseCode,CountByQuantity,RatioToHSUnitQuantity,RatioToHSUnitWeight) values"
			+ " ('MTP1','MT',1,2,1),('MTP2','MT',0,1,0.5);"
			+ "insert into T_P_ProductBatch (EnterpriseCode,ProductBatchID,EntProductId,StorageAmount,PassedAmount,HSPassedAmount) values"
			+ " ('MT','PB1','MTP1',100,0,0),('MT','PB2','MTP2',50,5,2.5);";

		static string Pass(string declare, string details)
		{
			// The details are nested inside OBJ_DeclarePassDetail.
			return X("DeclarePass", "TechRegCode", "MT", "DeclareNo", declare, "OBJ_DeclarePassDetail", details);
		}

		static string Detail(string batch, string compose, string amount, string weight)
		{
			return X("DeclarePassDetail", "ProductBatchNo", batch, "ComposeBatchNo", compose, "PassAmount", amount, "PassWeight", weight);
		}

		[Fact]
		public void DeclarePassStoresTheNoticeAndRaisesThePassedAmountsByTheProductsRatio()
		{
			Reset(PassSeed);
			// PB1 counts by quantity: PassedAmount becomes 0+10=10 and HSPassedAmount 0+10×2=20.
			// PB2 counts by weight: 5+20.5=25.5 and 2.5+20.5×0.5=12.75. Each detail also gets a
			// StorageAdjust row whose storage stays at the StorageAmount.
			Assert.True(Run("INSPDeclarePassNotice;4", Pass("D1", Detail("PB1", "MTB:1", "10", "0") + Detail("PB2", "MTB:2", "0", "20.5"))));

			// ComposeBatchID is the part of MTB:1 before the colon.
			Assert.Equal("D1|MTB|1", Rows("select DeclareNo,ComposeBatchID,abs(timestampdiff(second,ReceiveDate,now()))<60 from T_P_DeclarePass where EnterpriseCode='MT'"));
			Assert.Equal("PB1|MTB|10|100|100;PB2|MTB|20.5|50|50", Rows("select ProductBatchID,ExportComposeBatchID,CIQPassedQuantity,PreStorage,NewStorage from T_P_StorageAdjust where EnterpriseCode='MT' order by StorageAdjustID"));
			Assert.Equal("PB1|100|10|20;PB2|50|25.5|12.75", Rows("select ProductBatchID,StorageAmount,PassedAmount,HSPassedAmount from T_P_ProductBatch where EnterpriseCode='MT' order by 1"));
		}

		[Fact]
		public void DeclarePassWithAnUnknownBatchThrowsAndLeavesNothing()
		{
			Reset(PassSeed);
			// PB9 has no batch row. The test expects the error to name it and the whole message to
			// roll back, so PB1's amounts stay at zero.
			XRMappingException ex = Assert.Throws<XRMappingException>(() => Run("INSPDeclarePassNotice;4", Pass("D2", Detail("PB1", "MTB:1", "3", "0") + Detail("PB9", "MTB:2", "1", "0"))));

			Assert.Equal("报文中的生产批(批号:PB9)不存在", ex.Message);
			Assert.Equal("", Rows("select * from T_P_DeclarePass where EnterpriseCode='MT'"));
			Assert.Equal("", Rows("select * from T_P_StorageAdjust where EnterpriseCode='MT'"));
			Assert.Equal("PB1|0|0;PB2|5|2.5", Rows("select ProductBatchID,PassedAmount,HSPassedAmount from T_P_ProductBatch where EnterpriseCode='MT' order by 1"));
		}

		const string Wood = "<WoodReceipt><TechRegCode>MT</TechRegCode><ApplyNo>W001</ApplyNo></WoodReceipt>";

		[Theory]
		[InlineData("WoodCreateProductBatchReceipt;4", "OnCreateProductBatchReceipt")]
		[InlineData("WoodIdentifierReceipt;4", "OnIdentifierReceipt")]
		[InlineData("WoodResultReportReceipt;4", "OnResultReportReceipt")]
		[InlineData("WoodSpecificationReceipt;4", "OnSpecificationReceipt")]
		[InlineData("WoodStoreStatusReceipt;4", "OnStoreStatusReceipt")]
		public void WoodReceiptGoesToTheModulesMethodOfItsName(string topic, string method)
		{
			// Each receipt topic must write exactly one file to the wood folder, named with the
			// handling method and an underscore, and carrying the message content.
			string file = Assert.Single(Sent("wood", () => Assert.True(Run(topic, Wood))));

			Assert.StartsWith(method + "_", Path.GetFileName(file));
			Assert.Contains("<ApplyNo>W001</ApplyNo>", File.ReadAllText(file));
		}

		[Fact]
		public void WoodReceiptWithoutTheModuleThrows()
		{
			// The module file is renamed aside so the processor cannot find it.
			string module = Screens.Bin + "Heroic.TempAnalyse.NineTowns2.dll";
			File.Move(module, module + ".aside");
			try
			{
				string[] kept = Sent("wood", () => Assert.Equal("不存在木质包装处理模块,无法处理除害处理申请审核回执",
					Assert.Throws<Exception>(() => Run("WoodIdentifierReceipt;4", Wood)).Message));
				Assert.Empty(kept);
			}
			finally
			{
				// Restoring in finally keeps the file in place for later tests even when the
				// assertions fail.
				File.Move(module + ".aside", module);
			}
		}

		[Theory]
		[InlineData("EnterpriseProductInfo")]
		[InlineData("EntProductPropertiesInfo")]
		public void DeleteActionClearsTheMonitorFlagOfEveryItem(string name)
		{
			Reset("insert into T_Base_EntProductSuperviseInfo values ('MT','MTC1',1),('MT','MTC2',1),('MT','MTC3',1);");
			// Action D for either topic must clear the monitor flag of MTC1 and MTC2 only, leaving
			// MTC3 at 1.
			Assert.True(Run(name + ";4", X(name, "TechRegCode", "MT", "ProductCIQCode", "MTC1") + X(name, "TechRegCode", "MT", "ProductCIQCode", "MTC2"), "D"));

			Assert.Equal("MTC1|0;MTC2|0;MTC3|1", Rows(FlagRows));
		}

		[Fact]
		public void DeleteActionRemovesEveryRecordFormOfTheMessage()
		{
			Reset("insert into T_MM_RecordEntForm (EnterpriseCode,DocID) values ('MT','R1'),('MT','R2'),('MT','R3');");
			// With action D, the name and batch can be empty, since only DocID selects the rows to
			// delete. R3, absent from the message, must remain.
			Assert.True(Run("RecordEntForm;4", Record("R1", "", "") + Record("R2", "", ""), "D"));

			Assert.Equal("R3", Rows("select DocID from T_MM_RecordEntForm where EnterpriseCode='MT'"));
		}

		[Fact]
		public void UnknownTopicReturnsFalseAndWritesNothing()
		{
			Reset();
			// An unknown topic returns false instead of throwing, and the valid enterprise content
			// in it must leave neither a row nor a file.
			string[] sent = Sent("outbox", () => Assert.False(Run("NoSuchTopic;4", X("EnterpriseInfo", "TechRegCode", "MT", "EnterpriseName", "示例木业", "Address", "示例路1号"))));

			Assert.Empty(sent);
			Assert.Equal("", Rows("select * from T_Base_Enterprise where EnterpriseCode='MT'"));
		}
	}
}
