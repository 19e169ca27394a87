// Stand-in for the runtime's data layer: the "Default" store runs the cursors' SQL Server SQL on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using GeneXus.Application;
using Microsoft.Data.Sqlite;

namespace GeneXus.Data
{
	public interface IGxDataStore
	{
		SmartCacheProvider SmartCacheProvider { get; }
	}

	public class SmartCacheProvider
	{
		/// <summary>
		/// The body is empty in this stub, so no cached query is invalidated. The GeneXus runtime
		/// uses this call to mark the table as changed for its smart cache.
		/// </summary>
		public void SetUpdated( String table )
		{
		}
	}

	public class GxDataStore : IGxDataStore
	{
		private readonly String connectionString;
		private SqliteConnection connection;
		private SqliteTransaction transaction;

		public GxDataStore( String connectionString )
		{
			this.connectionString = connectionString;
		}

		public SmartCacheProvider SmartCacheProvider { get; } = new SmartCacheProvider();

		internal SqliteCommand createCommand( String sql )
		{
			if ( connection == null )
			{
				connection = new SqliteConnection(connectionString);
				connection.Open();
			}
			transaction = transaction ?? connection.BeginTransaction(true);
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = transaction;
			return command;
		}

		internal void commit( )
		{
			transaction?.Commit();
			transaction?.Dispose();
			transaction = null;
		}

		internal void close( )
		{
			transaction?.Dispose();
			transaction = null;
			connection?.Dispose();
			connection = null;
		}
	}
}

namespace GeneXus.Data.NTier
{
	public static class DataStoreUtil
	{
		public const String ConnectionVariable = "GX_DEFAULT_CONNECTION";

		public static void LoadDataStores( IGxContext context )
		{
			((GxContext)context).dataStores["Default"] = new GxDataStore(Environment.GetEnvironmentVariable(ConnectionVariable));
		}
	}

	[Flags]
	public enum GxErrorMask
	{
		GX_NOMASK = 0,
		GX_MASKLOOPLOCK = 1
	}

	public enum GxCacheFrequency
	{
		OFF = 0
	}

	public class CursorDef
	{
		internal readonly String stmt;
		internal readonly Object[] parms;

		public CursorDef( String name, String stmt, bool updatable, GxErrorMask errMask, bool hasNested, IDataStoreHelper parent, Object[] parms, int fetchSize, GxCacheFrequency cacheFrequency, bool hasBlob, bool hasOutParms )
		{
			this.stmt = stmt;
			this.parms = parms;
		}

		public CursorDef( String name, String stmt, GxErrorMask errMask, Object[] parms )
		{
			this.stmt = stmt;
			this.parms = parms;
		}
	}

	public interface ICursor
	{
	}

	public abstract class Cursor : ICursor
	{
		internal readonly CursorDef def;

		protected Cursor( CursorDef def )
		{
			this.def = def;
		}
	}

	public class ForEachCursor : Cursor
	{
		public ForEachCursor( CursorDef def ) : base(def)
		{
		}
	}

	public class UpdateCursor : Cursor
	{
		public UpdateCursor( CursorDef def ) : base(def)
		{
		}
	}

	public interface IFieldGetter
	{
		String getVarchar( int column );
		short getShort( int column );
		long getLong( int column );
		DateTime getGXDate( int column );
		DateTime getGXDateTime( int column );
		bool wasNull( int column );
	}

	public interface IFieldSetter
	{
		void SetParameter( int position, Object value );
		void setNull( int position, SqlDbType type );
	}

	public interface IDataStoreHelper
	{
		ICursor[] getCursors( );
		void getResults( int cursor, IFieldGetter rslt, Object[] buf );
		void setParameters( int cursor, IFieldSetter stmt, Object[] parms );
		Object[] getDynamicStatement( int cursor, IGxContext context, Object[] dynConstraints );
	}

	public class DataStoreHelperBase
	{
		public virtual Object[] getDynamicStatement( int cursor, IGxContext context, Object[] dynConstraints )
		{
			throw new ArgumentOutOfRangeException(nameof(cursor), "Cursor " + cursor + " has no dynamic statement");
		}
	}

	public interface IDataStoreProvider
	{
		void dynParam( int cursor, Object[] dynConstraints );
		void execute( int cursor, Object[] parms );
		int getStatus( int cursor );
		void readNext( int cursor );
		void close( int cursor );
	}

	public class DataStoreProvider : IDataStoreProvider
	{
		private readonly IGxContext context;
		private readonly IDataStoreHelper helper;
		private readonly Object[][] buffers;
		private readonly ICursor[] cursors;
		private readonly String[] dynamicStmts;
		private readonly List<Object[]>[] rows;
		private readonly int[] positions;

		public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
		{
			this.context = context;
			this.helper = helper;
			this.buffers = buffers;
			cursors = helper.getCursors();
			dynamicStmts = new String[cursors.Length];
			rows = new List<Object[]>[cursors.Length];
			positions = new int[cursors.Length];
		}

		public void dynParam( int cursor, Object[] dynConstraints )
		{
			dynamicStmts[cursor] = (String)helper.getDynamicStatement(cursor, context, (Object[])dynConstraints[0])[0];
		}

		public void execute( int cursor, Object[] parms )
		{
			CursorDef def = ((Cursor)cursors[cursor]).def;
			using SqliteCommand command = ((GxDataStore)context.GetDataStore("Default")).createCommand(toSqlite(dynamicStmts[cursor] ?? def.stmt));
			helper.setParameters(cursor, new FieldSetter(command, def.parms), parms);
			if ( !(cursors[cursor] is ForEachCursor) )
			{
				command.ExecuteNonQuery();
				return;
			}
			rows[cursor] = new List<Object[]>();
			using ( SqliteDataReader reader = command.ExecuteReader() )
			{
				while ( reader.Read() )
				{
					Object[] row = new Object[reader.FieldCount];
					reader.GetValues(row);
					rows[cursor].Add(row);
				}
			}
			positions[cursor] = -1;
			readNext(cursor);
		}

		public int getStatus( int cursor )
		{
			return rows[cursor] != null && positions[cursor] < rows[cursor].Count ? 0 : 101;
		}

		public void readNext( int cursor )
		{
			positions[cursor]++;
			if ( getStatus(cursor) == 0 )
			{
				helper.getResults(cursor, new FieldGetter(rows[cursor][positions[cursor]]), buffers[cursor]);
			}
		}

		public void close( int cursor )
		{
			rows[cursor] = null;
		}

		internal static String toSqlite( String sql )
		{
			sql = Regex.Replace(sql, @"\s*WITH \((NOLOCK|UPDLOCK)\)", "");
			Match top = Regex.Match(sql, @"^SELECT TOP (\d+) ");
			return top.Success ? "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value : sql;
		}
	}

	internal class FieldSetter : IFieldSetter
	{
		private readonly SqliteCommand command;
		private readonly Object[] parms;

		internal FieldSetter( SqliteCommand command, Object[] parms )
		{
			this.command = command;
			this.parms = parms;
		}

		public void SetParameter( int position, Object value )
		{
			command.Parameters.AddWithValue((String)((Object[])parms[position - 1])[0], value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : value);
		}

		public void setNull( int position, SqlDbType type )
		{
			SetParameter(position, DBNull.Value);
		}
	}

	internal class FieldGetter : IFieldGetter
	{
		private readonly Object[] row;

		internal FieldGetter( Object[] row )
		{
			this.row = row;
		}

		public bool wasNull( int column )
		{
			return row[column - 1] is DBNull;
		}

		public String getVarchar( int column )
		{
			return wasNull(column) ? "" : Convert.ToString(row[column - 1], CultureInfo.InvariantCulture);
		}

		public short getShort( int column )
		{
			return wasNull(column) ? (short)0 : Convert.ToInt16(row[column - 1], CultureInfo.InvariantCulture);
		}

		public long getLong( int column )
		{
			return wasNull(column) ? 0 : Convert.ToInt64(row[column - 1], CultureInfo.InvariantCulture);
		}

		public DateTime getGXDate( int column )
		{
			return getGXDateTime(column).Date;
		}

		public DateTime getGXDateTime( int column )
		{
			return wasNull(column) ? DateTime.MinValue : DateTime.Parse(getVarchar(column), CultureInfo.InvariantCulture);
		}
	}
}
