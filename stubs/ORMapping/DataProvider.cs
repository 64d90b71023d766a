// Stand-in for the O/R mapper's start folder setting and its data provider: the connection it hands
// out is the platform's, opened through the OLE DB stand-in over MariaDB.
using System.Data;
using System.Data.OleDb;
using StubSupport;

namespace ORMapping.Utils
{
	public class AppConfigurationSettings
	{
		/// <summary>
		/// The start folder, ending in a separator.
		/// </summary>
		public static string BaseDirectory
		{
			get { return StubSettings.BaseDirectory; }
		}
	}
}

namespace ORMapping.Accesslayer.DataProvider
{
	public class DataProviderFactory
	{
		public static DataProviderFactory createInstance()
		{
			return new DataProviderFactory();
		}

		/// <summary>
		/// A new, closed connection with the platform's OLE DB connection string.
		/// </summary>
		public IDbConnection getNewConnection()
		{
			return new OleDbConnection(StubSettings.Get("ConnectionString"));
		}
	}
}
