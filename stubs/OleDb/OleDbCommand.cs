// Stand-in for System.Data.OleDb (see OleDbConnection.cs): commands, readers and the adapter,
// handing on to MySqlConnector, which binds the code's "?" marks by position.
using MySqlConnector;

namespace System.Data.OleDb
{
	/// <summary>
	/// Unlike System.Data.OleDb, where Parameters is an OleDbParameterCollection, this stub hands
	/// out the MySqlConnector collection.
	/// </summary>
	internal class OleDbCommand : IDbCommand
	{
		internal readonly MySqlCommand Inner = new MySqlCommand();
		private OleDbConnection connection;
		private OleDbTransaction transaction;

		public OleDbCommand()
		{
		}

		public OleDbCommand(string commandText, OleDbConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public string CommandText { get { return Inner.CommandText; } set { Inner.CommandText = value; } }
		public int CommandTimeout { get { return Inner.CommandTimeout; } set { Inner.CommandTimeout = value; } }
		public CommandType CommandType { get { return Inner.CommandType; } set { Inner.CommandType = value; } }
		public UpdateRowSource UpdatedRowSource { get { return Inner.UpdatedRowSource; } set { Inner.UpdatedRowSource = value; } }
		public MySqlParameterCollection Parameters { get { return Inner.Parameters; } }
		IDataParameterCollection IDbCommand.Parameters { get { return Inner.Parameters; } }

		public OleDbConnection Connection
		{
			get { return connection; }
			set
			{
				connection = value;
				Inner.Connection = value == null ? null : value.Inner;
			}
		}

		IDbConnection IDbCommand.Connection
		{
			get { return connection; }
			set { Connection = (OleDbConnection)value; }
		}

		public OleDbTransaction Transaction
		{
			get { return transaction; }
			set
			{
				transaction = value;
				Inner.Transaction = value == null ? null : value.Inner;
			}
		}

		IDbTransaction IDbCommand.Transaction
		{
			get { return transaction; }
			set { Transaction = (OleDbTransaction)value; }
		}

		public IDbDataParameter CreateParameter() { return Inner.CreateParameter(); }
		public int ExecuteNonQuery() { return Inner.ExecuteNonQuery(); }
		public object ExecuteScalar() { return Inner.ExecuteScalar(); }
		public OleDbDataReader ExecuteReader() { return new OleDbDataReader(Inner.ExecuteReader()); }
		/// <summary>
		/// Through IDbCommand this stub returns the MySqlDataReader itself, unlike
		/// System.Data.OleDb, which returns an OleDbDataReader.
		/// </summary>
		IDataReader IDbCommand.ExecuteReader() { return Inner.ExecuteReader(); }
		IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior) { return Inner.ExecuteReader(behavior); }
		public void Prepare() { Inner.Prepare(); }
		public void Cancel() { Inner.Cancel(); }
		public void Dispose() { Inner.Dispose(); }
	}

	/// <summary>
	/// This stub reader offers only the two indexers, Read and Close, while the System.Data.OleDb
	/// reader implements the whole IDataReader interface.
	/// </summary>
	internal class OleDbDataReader
	{
		private readonly MySqlDataReader inner;

		internal OleDbDataReader(MySqlDataReader inner)
		{
			this.inner = inner;
		}

		public object this[string name] { get { return inner[name]; } }
		public object this[int i] { get { return inner[i]; } }
		public bool Read() { return inner.Read(); }
		public void Close() { inner.Close(); }
	}

	internal class OleDbDataAdapter
	{
		public OleDbCommand SelectCommand { get; set; }

		public int Fill(DataSet dataSet)
		{
			return new MySqlDataAdapter(SelectCommand.Inner).Fill(dataSet);
		}
	}
}
