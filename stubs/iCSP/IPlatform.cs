// Stand-in for the iCSP platform's client stub interfaces (namespace iCSP.Stub): only the members the
// screens and the message processing call.
namespace iCSP.Stub
{
	public interface IPlatform
	{
		IDBInfo getDBInfo(string svrInstanceID);
	}

	public interface IPlatformClient
	{
		IDBInfo getDBInfo(string svrInstanceID);
	}

	/// <summary>
	/// The database of one server instance, as the platform reports it.
	/// </summary>
	public interface IDBInfo
	{
		string DBMSPROVIDER_OLEDB { get; }
		string DBMSPROVIDER_SQLCLIENT { get; }
		string getDBMSProvider();
		string getDataSource();
		string getDBMSIP();
		string getDBUser();
		string getDBPassword();
	}
}
