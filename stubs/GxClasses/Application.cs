// Stand-in for the runtime's application context: the data stores of one run and its local formats.
using System;
using System.Collections.Generic;
using GeneXus.Data;
using GeneXus.Utils;

namespace GeneXus.Application
{
	public interface IGxContext
	{
		LocalUtil localUtil { get; }
		short Gx_err { get; set; }
		IGxDataStore GetDataStore( String name );
		void SetDefaultTheme( String theme );
		void SetSubmitInitialConfig( IGxContext context );
		void CommitDataStores( String callerName );
		void CloseConnections( );
	}

	public class GxContext : IGxContext
	{
		internal readonly Dictionary<String, GxDataStore> dataStores = new Dictionary<String, GxDataStore>();

		public LocalUtil localUtil { get; } = new LocalUtil();

		public short Gx_err { get; set; }

		public IGxDataStore GetDataStore( String name )
		{
			return dataStores[name];
		}

		public void SetDefaultTheme( String theme )
		{
		}

		public void SetSubmitInitialConfig( IGxContext context )
		{
		}

		public void CommitDataStores( String callerName )
		{
			foreach ( GxDataStore store in dataStores.Values )
			{
				store.commit();
			}
		}

		public void CloseConnections( )
		{
			foreach ( GxDataStore store in dataStores.Values )
			{
				store.close();
			}
		}
	}
}
