// Stand-in for the iCSP platform: a plain platform client that answers from the settings file of the
// start folder, and an outbox folder where each message sent to the platform lands as a file.
using System;
using System.IO;
using System.Threading;
using StubSupport;

namespace iCSP.Stub
{
	public class PlatformClient : IPlatformClient, IPlatform
	{
		private static int sent;

		public IDBInfo getDBInfo(string svrInstanceID)
		{
			return new DBInfo();
		}

		/// <summary>
		/// Sends a message through the platform: it lands in the outbox folder (setting Outbox) with
		/// its target, topic, version and body, and its file path is returned.
		/// </summary>
		public static string SendMessage(string target, string topic, int version, string body)
		{
			string file = Path.Combine(StubSettings.Folder("Outbox"), string.Format("{0:yyyyMMddHHmmssfff}_{1}_{2}_{3}.msg", DateTime.Now, Interlocked.Increment(ref sent), target, topic));
			File.WriteAllText(file, "Target: " + target + "\nTopic: " + topic + "\nVersion: " + version + "\n\n" + body);
			return file;
		}

		private class DBInfo : IDBInfo
		{
			public string DBMSPROVIDER_OLEDB { get { return "OLEDB"; } }
			public string DBMSPROVIDER_SQLCLIENT { get { return "SQLCLIENT"; } }
			public string getDBMSProvider() { return StubSettings.Get("Provider").ToUpper(); }

			/// <summary>
			/// The Access file for OLE DB, the database name for any other provider.
			/// </summary>
			public string getDataSource()
			{
				return getDBMSProvider() == DBMSPROVIDER_OLEDB ? StubSettings.Path("AccessFile") : StubSettings.Get("DataSource");
			}

			public string getDBMSIP() { return StubSettings.Get("Server"); }
			public string getDBUser() { return StubSettings.Get("User"); }
			public string getDBPassword() { return StubSettings.Get("Password"); }
		}
	}
}
