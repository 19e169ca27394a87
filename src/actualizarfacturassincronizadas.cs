/*
 * Marks a company's electronic invoice rows as synchronized, using a collection of CFE items that
 * each carry a unique invoice id and an existence flag. Each entry point copies the company id and
 * collection into fields, calls initialize to build the data-store provider and its result
 * buffers, then runs executePrivate. That method walks the items, flags missing ones as pending
 * with a user message, and for the others locks and updates the matching FEFactura rows through
 * two cursors defined by the helper class. All updates are committed together after the loop, and
 * cleanup then runs.
 */
using System;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using GeneXus.Utils;
using System.Data;
namespace GeneXus.Programs
{
	public class actualizarfacturassincronizadas : GXProcedure
	{
		/// <summary>
		/// Standalone use: it creates its own context, so IsMain is true and cleanup closes the
		/// connections afterwards.
		/// </summary>
		public actualizarfacturassincronizadas( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Runs inside a caller's context; IsMain is false, so cleanup leaves the shared
		/// connections open.
		/// </summary>
		public actualizarfacturassincronizadas( IGxContext context )
		{
			this.context = context;
			IsMain = false;
			dsDefault = context.GetDataStore("Default");
		}

		public void release( )
		{
		}

		/// <summary>
		/// The collection and the flag are passed by ref and written back after the run; pendientes
		/// ends true if at least one item had Existe equal to 0.
		/// </summary>
		public void execute( long aP0_empresaid ,
							 ref SdtConsultarDatosCFE aP1_ConsultarDatosCFE ,
							 ref bool aP2_pendientes )
		{
			this.AV8empresaid = aP0_empresaid;
			this.AV24ConsultarDatosCFE = aP1_ConsultarDatosCFE;
			this.AV22pendientes = aP2_pendientes;
			initialize();
			executePrivate();
			aP1_ConsultarDatosCFE=this.AV24ConsultarDatosCFE;
			aP2_pendientes=this.AV22pendientes;
		}

		/// <summary>
		/// Returns the pending flag as the method result instead of through a ref parameter.
		/// </summary>
		public bool executeUdp( long aP0_empresaid ,
								ref SdtConsultarDatosCFE aP1_ConsultarDatosCFE )
		{
			this.AV8empresaid = aP0_empresaid;
			this.AV24ConsultarDatosCFE = aP1_ConsultarDatosCFE;
			this.AV22pendientes = aP2_pendientes;
			initialize();
			executePrivate();
			aP1_ConsultarDatosCFE=this.AV24ConsultarDatosCFE;
			aP2_pendientes=this.AV22pendientes;
			return AV22pendientes ;
		}

		/// <summary>
		/// Runs the work on a thread-pool thread using a new instance whose context is configured
		/// from this one; the method returns without waiting for that run.
		/// </summary>
		public void executeSubmit( long aP0_empresaid ,
								   ref SdtConsultarDatosCFE aP1_ConsultarDatosCFE ,
								   ref bool aP2_pendientes )
		{
			actualizarfacturassincronizadas objactualizarfacturassincronizadas;
			objactualizarfacturassincronizadas = new actualizarfacturassincronizadas();
			objactualizarfacturassincronizadas.AV8empresaid = aP0_empresaid;
			objactualizarfacturassincronizadas.AV24ConsultarDatosCFE = aP1_ConsultarDatosCFE;
			objactualizarfacturassincronizadas.AV22pendientes = aP2_pendientes;
			objactualizarfacturassincronizadas.context.SetSubmitInitialConfig(context);
			objactualizarfacturassincronizadas.initialize();
			System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback(executePrivateCatch),objactualizarfacturassincronizadas);
			aP1_ConsultarDatosCFE=this.AV24ConsultarDatosCFE;
			aP2_pendientes=this.AV22pendientes;
		}

		/// <summary>
		/// Logs any exception from the background run to the event log under "Design" and then
		/// rethrows it.
		/// </summary>
		private void executePrivateCatch( Object stateInfo )
		{
			try
			{
				((actualizarfacturassincronizadas)stateInfo).executePrivate();
			}
			catch ( Exception e )
			{
				GXUtil.SaveToEventLog( "Design", e);
				throw;
			}
		}

		void executePrivate( )
		{
			// Reset so the flag reflects only the items of this call.
			AV22pendientes = false;
			// The collection is indexed from 1, so the loop runs while the index is at most Count;
			// an empty collection skips straight to the commit.
			AV32GXV1 = 1;
			while ( ( AV32GXV1 <= AV24ConsultarDatosCFE.gxTpr_Cfe.Count ) )
			{
				AV25cfeItem = ((SdtConsultarDatosCFE_CFEItem)AV24ConsultarDatosCFE.gxTpr_Cfe.Item(AV32GXV1));
				// An item with Existe equal to 0 is not looked up in the database; it only marks
				// the run as pending and is reported to the user and the debug log.
				if ( ( AV25cfeItem.gxTpr_Existe == 0 ) )
				{
					AV22pendientes = true;
					GX_msglist.addItem("no se pudo sincronizar CFE : "+AV25cfeItem.gxTpr_Fefacturaidunico);
					new prcdebug(context ).execute(  "no sincronizo "+AV25cfeItem.gxTpr_Fefacturaidunico) ;
				}
				else
				{
					// Records whether the query returned any row, so the "no encuentra" debug line
					// is written only when nothing matched.
					AV33GXLvl9 = 0;
					/* Using cursor P00672 */
					pr_default.execute(0, new Object[] {AV8empresaid, AV25cfeItem.gxTpr_Fefacturaidunico});
					// Rows are read until the provider status becomes 101, which ends the loop;
					// the SELECT takes update locks on the rows it matches.
					while ( (pr_default.getStatus(0) != 101) )
					{
						A321FEFacturaIdUnico = P00672_A321FEFacturaIdUnico[0];
						n321FEFacturaIdUnico = P00672_n321FEFacturaIdUnico[0];
						A1EmpresaId = P00672_A1EmpresaId[0];
						A324FEFacturaSincronizada = P00672_A324FEFacturaSincronizada[0];
						n324FEFacturaSincronizada = P00672_n324FEFacturaSincronizada[0];
						A2FEFechaAlta = P00672_A2FEFechaAlta[0];
						A3FECabId = P00672_A3FECabId[0];
						AV33GXLvl9 = 1;
						new prcdebug(context ).execute(  "encuentra "+AV25cfeItem.gxTpr_Fefacturaidunico) ;
						// Convert.ToInt16(true) gives 1; the null flag is cleared so setParameters
						// sends the value rather than NULL.
						A324FEFacturaSincronizada = System.Convert.ToInt16(true);
						n324FEFacturaSincronizada = false;
						/* Using cursor P00673 */
						pr_default.execute(1, new Object[] {n324FEFacturaSincronizada, A324FEFacturaSincronizada, A1EmpresaId, A2FEFechaAlta, A3FECabId});
						// The row is updated through its key columns EmpresaId, FEFechaAlta and
						// FECabId rather than the unique id used in the search.
						pr_default.close(1);
						// Tells the smart cache that FEFactura changed, so cached results for that
						// table are not reused.
						dsDefault.SmartCacheProvider.SetUpdated("FEFactura");
						pr_default.readNext(0);
					}
					pr_default.close(0);
					if ( ( AV33GXLvl9 == 0 ) )
					{
						new prcdebug(context ).execute(  "no encuentra "+AV25cfeItem.gxTpr_Fefacturaidunico) ;
					}
				}
				AV32GXV1 = AV32GXV1+1;
			}
			// A single commit covers every update made in the loop.
			context.CommitDataStores("ActualizarFacturasSincronizadas");
			cleanup();
		}

		public void cleanup( )
		{
			CloseOpenCursors();
			// Only a standalone instance owns its connections, so only it closes them.
			if ( IsMain )
			{
				context.CloseConnections();
			}
			exitApplication();
		}

		protected void CloseOpenCursors( )
		{
		}

		/// <summary>
		/// Prepares the result buffers for cursor 0; their order in the first inner array must
		/// match the buf indices used in getResults.
		/// </summary>
		public override void initialize( )
		{
			AV25cfeItem = new SdtConsultarDatosCFE_CFEItem(context);
			scmdbuf = "";
			P00672_A321FEFacturaIdUnico = new string[] {""} ;
			P00672_n321FEFacturaIdUnico = new bool[] {false} ;
			P00672_A1EmpresaId = new long[1] ;
			P00672_A324FEFacturaSincronizada = new short[1] ;
			P00672_n324FEFacturaSincronizada = new bool[] {false} ;
			P00672_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
			P00672_A3FECabId = new long[1] ;
			A321FEFacturaIdUnico = "";
			A2FEFechaAlta = DateTime.MinValue;
			// The second inner array is empty because the update cursor returns no rows.
			pr_default = new DataStoreProvider(context, new actualizarfacturassincronizadas__default(),
				new Object[][] {
					new Object[] {
					P00672_A321FEFacturaIdUnico, P00672_n321FEFacturaIdUnico, P00672_A1EmpresaId, P00672_A324FEFacturaSincronizada, P00672_n324FEFacturaSincronizada, P00672_A2FEFechaAlta, P00672_A3FECabId
					}
					, new Object[] {
					}
				}
			);
			context.Gx_err = 0;
		}

		private short AV33GXLvl9 ;
		private short A324FEFacturaSincronizada ;
		private int AV32GXV1 ;
		private long AV8empresaid ;
		private long A1EmpresaId ;
		private long A3FECabId ;
		private string scmdbuf ;
		private DateTime A2FEFechaAlta ;
		private bool AV22pendientes ;
		private bool n321FEFacturaIdUnico ;
		private bool n324FEFacturaSincronizada ;
		private string A321FEFacturaIdUnico ;
		private IGxDataStore dsDefault ;
		private SdtConsultarDatosCFE aP1_ConsultarDatosCFE ;
		private bool aP2_pendientes ;
		private IDataStoreProvider pr_default ;
		private string[] P00672_A321FEFacturaIdUnico ;
		private bool[] P00672_n321FEFacturaIdUnico ;
		private long[] P00672_A1EmpresaId ;
		private short[] P00672_A324FEFacturaSincronizada ;
		private bool[] P00672_n324FEFacturaSincronizada ;
		private DateTime[] P00672_A2FEFechaAlta ;
		private long[] P00672_A3FECabId ;
		private SdtConsultarDatosCFE AV24ConsultarDatosCFE ;
		private SdtConsultarDatosCFE_CFEItem AV25cfeItem ;
	}

	/// <summary>
	/// Holds the SQL for both cursors and maps parameters and result columns between them and the
	/// procedure's buffers.
	/// </summary>
	public class actualizarfacturassincronizadas__default : DataStoreHelperBase, IDataStoreHelper
	{
		/// <summary>
		/// Index 0 is the SELECT loop and index 1 the UPDATE, matching the numbers passed to
		/// pr_default.execute and close.
		/// </summary>
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new Cursor[] {
			  new ForEachCursor(def[0])
			 ,new UpdateCursor(def[1])
			};
		}

		/// <summary>
		/// Shared by all instances and built on the first getCursors call.
		/// </summary>
		private static CursorDef[] def;
		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				 Object[] prmP00672;
				 prmP00672 = new Object[] {
				new Object[] {"@AV8empresaid",SqlDbType.Decimal,18,0} ,
				new Object[] {"@AV25cfeItem__Fefacturaidunico",SqlDbType.VarChar,200,0}
				} ;
				 Object[] prmP00673;
				 prmP00673 = new Object[] {
				new Object[] {"@FEFacturaSincronizada",SqlDbType.SmallInt,1,0} ,
				new Object[] {"@EmpresaId",SqlDbType.Decimal,18,0} ,
				new Object[] {"@FEFechaAlta",SqlDbType.DateTime,8,0} ,
				new Object[] {"@FECabId",SqlDbType.Decimal,15,0}
				} ;
				 def= new CursorDef[] {
					new CursorDef("P00672", "SELECT [FEFacturaIdUnico], [EmpresaId], [FEFacturaSincronizada], [FEFechaAlta], [FECabId] FROM [FEFactura] WITH (UPDLOCK) WHERE ([EmpresaId] = @AV8empresaid) AND ([FEFacturaIdUnico] = @AV25cfeItem__Fefacturaidunico) ORDER BY [EmpresaId] ",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00672,1, GxCacheFrequency.OFF,true,false )
					,new CursorDef("P00673", "UPDATE [FEFactura] SET [FEFacturaSincronizada]=@FEFacturaSincronizada  WHERE [EmpresaId] = @EmpresaId AND [FEFechaAlta] = @FEFechaAlta AND [FECabId] = @FECabId", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,prmP00673)
				};
			}
		}

		public void getResults( int cursor ,
								IFieldGetter rslt ,
								Object[] buf )
		{
			switch ( cursor )
			{
				// Column numbers are 1-based positions in the SELECT list; each wasNull call
				// checks the column read just before it.
				case 0 :
					((string[]) buf[0])[0] = rslt.getVarchar(1);
					((bool[]) buf[1])[0] = rslt.wasNull(1);
					((long[]) buf[2])[0] = rslt.getLong(2);
					((short[]) buf[3])[0] = rslt.getShort(3);
					((bool[]) buf[4])[0] = rslt.wasNull(3);
					((DateTime[]) buf[5])[0] = rslt.getGXDate(4);
					((long[]) buf[6])[0] = rslt.getLong(5);
					return;
			}
		}

		public void setParameters( int cursor ,
								   IFieldSetter stmt ,
								   Object[] parms )
		{
			switch ( cursor )
			{
				// Parameters follow the order of the object array passed to execute(0) in
				// executePrivate: company id, then unique invoice id.
				case 0 :
					stmt.SetParameter(1, (long)parms[0]);
					stmt.SetParameter(2, (string)parms[1]);
					return;
				case 1 :
					// parms[0] is the null flag for FEFacturaSincronizada; executePrivate clears
					// it before the update, so the value 1 is sent.
					if ( (bool)parms[0] )
					{
						stmt.setNull( 1 , SqlDbType.SmallInt );
					}
					else
					{
						stmt.SetParameter(1, (short)parms[1]);
					}
					stmt.SetParameter(2, (long)parms[2]);
					stmt.SetParameter(3, (DateTime)parms[3]);
					stmt.SetParameter(4, (long)parms[4]);
					return;
			}
		}

	}

}
