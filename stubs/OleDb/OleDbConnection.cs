// Stand-in for System.Data.OleDb, whose Mono build throws "OleDb is not implemented" on every call.
// Only the members the code calls; each hands on to MySqlConnector. Compiled into each product
// assembly that uses OLE DB, where this source type wins over the one in System.Data.dll.
using System.Data.Common;
using MySqlConnector;

namespace System.Data.OleDb
{
	internal class OleDbConnection : IDbConnection
	{
		private string connectionString;
		internal readonly MySqlConnection Inner = new MySqlConnection();

		public OleDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		/// <summary>
		/// Keeps the OLE DB form; MySqlConnector gets it without its Provider part.
		/// </summary>
		public string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value;
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = value;
				builder.Remove("Provider");
				Inner.ConnectionString = builder.ConnectionString;
			}
		}

		public int ConnectionTimeout { get { return Inner.ConnectionTimeout; } }
		public string Database { get { return Inner.Database; } }
		public ConnectionState State { get { return Inner.State; } }

		/// <summary>
		/// Opens MariaDB in its MSSQL mode, so the code's [column] brackets work as written.
		/// </summary>
		public void Open()
		{
			Inner.Open();
			using (MySqlCommand mode = new MySqlCommand("set session sql_mode='MSSQL'", Inner))
				mode.ExecuteNonQuery();
		}

		public void Close()
		{
			Inner.Close();
		}

		public OleDbTransaction BeginTransaction()
		{
			return new OleDbTransaction(this, Inner.BeginTransaction());
		}

		public OleDbCommand CreateCommand()
		{
			OleDbCommand cmd = new OleDbCommand();
			cmd.Connection = this;
			return cmd;
		}

		IDbTransaction IDbConnection.BeginTransaction() { return BeginTransaction(); }
		IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il) { return new OleDbTransaction(this, Inner.BeginTransaction(il)); }
		IDbCommand IDbConnection.CreateCommand() { return CreateCommand(); }
		public void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
		public void Dispose() { Inner.Dispose(); }
	}

	internal class OleDbTransaction : IDbTransaction
	{
		internal readonly MySqlTransaction Inner;
		private readonly OleDbConnection connection;

		internal OleDbTransaction(OleDbConnection connection, MySqlTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}

		public OleDbConnection Connection { get { return connection; } }
		IDbConnection IDbTransaction.Connection { get { return connection; } }
		public IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
		public void Commit() { Inner.Commit(); }
		public void Rollback() { Inner.Rollback(); }
		public void Dispose() { Inner.Dispose(); }
	}
}
