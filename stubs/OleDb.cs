// Stand-in for the Jet OLE DB provider, which exists only on Windows (Mono's
// System.Data.OleDb is not implemented): only the members Form1 calls. Each
// class holds its Mono.Data.Sqlite counterpart and hands its calls on to it,
// so myemployees.mdb is a SQLite file here.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection m_conn;

		public OleDbConnection(string connectionString)
		{
			// DATA SOURCE names the database file, its backslashes read as directory separators.
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			// Any Provider keyword is ignored here, unlike System.Data.OleDb, which requires one
			// in the connection string.
			string file = ((string)builder["DATA SOURCE"]).Replace('\\', Path.DirectorySeparatorChar);
			m_conn = new SqliteConnection("Data Source=" + file);
		}
	}

	public class OleDbCommand
	{
		internal SqliteCommand m_command;

		public OleDbCommand(string sql, OleDbConnection conn)
		{
			m_command = new SqliteCommand(sql, conn.m_conn);
		}
	}

	public class OleDbDataAdapter
	{
		internal SqliteDataAdapter m_adapter;

		public OleDbDataAdapter()
		{
			m_adapter = new SqliteDataAdapter();
		}

		public OleDbDataAdapter(string sql, string connectionString)
		{
			m_adapter = new SqliteDataAdapter(sql, new OleDbConnection(connectionString).m_conn);
		}

		public bool ContinueUpdateOnError
		{
			set { m_adapter.ContinueUpdateOnError = value; }
		}

		public OleDbCommand SelectCommand
		{
			set { m_adapter.SelectCommand = value.m_command; }
		}

		public int Fill(DataSet dataSet, string srcTable)
		{
			return m_adapter.Fill(dataSet, srcTable);
		}

		public int Update(DataSet dataSet, string srcTable)
		{
			return m_adapter.Update(dataSet, srcTable);
		}
	}

	public class OleDbCommandBuilder
	{
		internal SqliteCommandBuilder m_builder;

		public OleDbCommandBuilder(OleDbDataAdapter adapter)
		{
			m_builder = new SqliteCommandBuilder(adapter.m_adapter);
		}
	}
}
