// Stand-in for SQL Server's management objects (SQLDMO: SQLServerClass, Databases, Database, QueryResults).
// No SQL Server runs here: each connect, kill, statement and disconnect is appended as one timestamped line
// to the log file of the setting SqlDmoLog. The sessions are the connected SQLServerClass objects of this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StubSupport;

namespace SQLDMO
{
	/// <summary>
	/// A connection to a server; while connected it is a session with an spid and a current database.
	/// </summary>
	public class SQLServerClass
	{
		private static readonly List<SQLServerClass> sessions = new List<SQLServerClass>();
		private static int lastSpid;

		internal int Spid;
		internal string Database;

		public SQLServerClass()
		{
			Databases = new Databases(this);
		}

		public bool LoginSecure { get; set; }

		public Databases Databases { get; private set; }

		public void Connect(object ServerName, object Login, object Password)
		{
			lock (sessions)
			{
				Spid = ++lastSpid;
				Database = "master";
				sessions.Add(this);
			}
			Log("connect server=" + ServerName + (LoginSecure ? " (Windows login)" : " login=" + Login));
		}

		/// <summary>
		/// The sessions of this process: columns SPID and DBNAME.
		/// </summary>
		public QueryResults EnumProcesses(object Who)
		{
			QueryResults results = new QueryResults("SPID", "DBNAME");
			lock (sessions)
			{
				foreach (SQLServerClass session in sessions)
					results.Add(session.Spid, session.Database);
			}
			return results;
		}

		public void KillProcess(int ProcessID)
		{
			lock (sessions)
				sessions.RemoveAll(s => s.Spid == ProcessID);
			Log("kill " + ProcessID);
		}

		public void DisConnect()
		{
			lock (sessions)
				sessions.Remove(this);
			Log("disconnect");
		}

		internal void Log(string text)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\tspid " + Spid + "\t"
				+ text.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine;
			lock (sessions)
				File.AppendAllText(StubSettings.Path("SqlDmoLog"), line);
		}
	}

	public class Databases
	{
		private readonly SQLServerClass server;

		internal Databases(SQLServerClass server)
		{
			this.server = server;
		}

		public Database Item(object Index, object Owner)
		{
			return new Database(server, Convert.ToString(Index));
		}
	}

	public class Database
	{
		private readonly SQLServerClass server;
		private readonly string name;

		internal Database(SQLServerClass server, string name)
		{
			this.server = server;
			this.name = name;
		}

		/// <summary>
		/// Records the statement as executed in this database; the results are empty.
		/// </summary>
		public QueryResults ExecuteWithResults(string Command, object Length)
		{
			server.Database = name;
			server.Log("exec [" + name + "] " + Command);
			return new QueryResults();
		}
	}

	/// <summary>
	/// A result table; rows and columns count from 1.
	/// </summary>
	public class QueryResults
	{
		private readonly string[] names;
		private readonly List<object[]> rows = new List<object[]>();

		internal QueryResults(params string[] columnNames)
		{
			names = columnNames;
		}

		internal void Add(params object[] row)
		{
			rows.Add(row);
		}

		public int Columns
		{
			get { return names.Length; }
		}

		public int Rows
		{
			get { return rows.Count; }
		}

		public string get_ColumnName(int Column)
		{
			return names[Column - 1];
		}

		public int GetColumnLong(int Row, int Column)
		{
			return Convert.ToInt32(rows[Row - 1][Column - 1]);
		}

		public string GetColumnString(int Row, int Column)
		{
			return Convert.ToString(rows[Row - 1][Column - 1]);
		}
	}
}
