/*
 * Closes an installation for one company. It reads the company's RUC and installation id, marks
 * the company's unsynchronized invoices in state ER or BE as synchronized, works out a closing
 * date, and reports all of these to the web-service object SdtO_WSInstalacionFinalizada. The
 * closing date is the day before the signing date of the earliest still-unsynchronized invoice
 * signed between a fixed start date and today (today excluded), or yesterday when there is no such
 * invoice. The three SQL statements are cursors 0 to 2 of procesocerrarinstalacion__default and
 * run in that order; initialize must run first to create their result arrays, today's date and the
 * service object. cleanup commits the data stores, so the UPDATE is committed only after the
 * service call returns.
 */
using System;
using System.Security;
using System.Data;
using System.Xml.Serialization;
using GeneXus.Application;
using GeneXus.Metadata;
using GeneXus.Procedure;
using GeneXus.Utils;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Programs;
namespace GeneXus.Programs {
public class procesocerrarinstalacion : GXProcedure
{
   /// <summary>
   /// Standalone use: it gets its own context, sets IsMain so cleanup closes the connections, and
   /// sets the default theme to Classic.
   /// </summary>
   public procesocerrarinstalacion( )
   {
      context = new GxContext( );
      DataStoreUtil.LoadDataStores( context);
      dsDefault = context.GetDataStore("Default");
      IsMain = true;
      context.SetDefaultTheme("Classic");
   }

   public procesocerrarinstalacion( IGxContext context )
   {
      this.context = context;
      IsMain = false;
      dsDefault = context.GetDataStore("Default");
   }

   public void release( )
   {
   }

   public void execute( long aP0_EmpresaId )
   {
      this.AV17EmpresaId = aP0_EmpresaId;
      initialize();
      executePrivate();
   }

   /// <summary>
   /// A fresh instance with its own context, given the caller's submit configuration, runs on a
   /// thread-pool worker; errors there are written to the event log and rethrown.
   /// </summary>
   public void executeSubmit( long aP0_EmpresaId )
   {
      procesocerrarinstalacion objprocesocerrarinstalacion;
      objprocesocerrarinstalacion = new procesocerrarinstalacion();
      objprocesocerrarinstalacion.AV17EmpresaId = aP0_EmpresaId;
      objprocesocerrarinstalacion.context.SetSubmitInitialConfig(context);
      objprocesocerrarinstalacion.initialize();
      System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(executePrivateCatch), objprocesocerrarinstalacion);
   }

   private void executePrivateCatch( object stateInfo )
   {
      try
      {
         ((procesocerrarinstalacion)stateInfo).executePrivate();
      }
      catch ( Exception e )
      {
         GXUtil.SaveToEventLog("Design", e);
         throw (e);
      }
   }

   void executePrivate( )
   {
      /* Using cursor P005C2 */
      pr_default.execute(0, new Object[] {AV17EmpresaId});
      // At most one row is read. If no company matches, AV10EmpresaRuc keeps its field default of
      // 0 and AV19EmpresaInstalacionId keeps the empty string from initialize, and the service
      // receives those values.
      while ( (pr_default.getStatus(0) != 101) )
      {
         A1EmpresaId = P005C2_A1EmpresaId[0];
         A169EmpresaRUC = P005C2_A169EmpresaRUC[0];
         A323EmpresaInstalacionID = P005C2_A323EmpresaInstalacionID[0];
         AV10EmpresaRuc = A169EmpresaRUC;
         AV19EmpresaInstalacionId = A323EmpresaInstalacionID;
         /* Exiting from a For First loop. */
         if (true) break;
      }
      pr_default.close(0);
      /* Using cursor P005C3 */
      pr_default.execute(1, new Object[] {AV17EmpresaId});
      pr_default.close(1);
      // Marks the FEFactura table as changed in the data store's smart cache after the UPDATE.
      dsDefault.SmartCacheProvider.SetUpdated("FEFactura") ;
      // Lower bound of the invoice search. Together with Gx_date, which initialize sets to today,
      // it gives a range from this date at midnight (inclusive) to today at midnight (exclusive).
      AV20fechaIni = context.localUtil.YMDToD( 2012, 1, 1);
      AV25GXLvl20 = 0;
      /* Using cursor P005C4 */
      pr_default.execute(2, new Object[] {AV17EmpresaId, AV20fechaIni, Gx_date});
      // Cursor 2 is a SELECT TOP 1 ordered by FECabTmstFirma, so the single row read is the
      // earliest-signed unsynchronized invoice in range.
      while ( (pr_default.getStatus(2) != 101) )
      {
         A1EmpresaId = P005C4_A1EmpresaId[0];
         A324FEFacturaSincronizada = P005C4_A324FEFacturaSincronizada[0];
         n324FEFacturaSincronizada = P005C4_n324FEFacturaSincronizada[0];
         A102FECabTmstFirma = P005C4_A102FECabTmstFirma[0];
         n102FECabTmstFirma = P005C4_n102FECabTmstFirma[0];
         A2FEFechaAlta = P005C4_A2FEFechaAlta[0];
         A3FECabId = P005C4_A3FECabId[0];
         AV25GXLvl20 = 1;
         AV18NuevoCierre = false;
         // Keeps only the date part of the signing timestamp and then steps back one day: a
         // signature on day D at 14:30 gives day D minus one. That date is also added to the
         // message list.
         AV11InstalacionFechaUltimoCierre = context.localUtil.YMDToD( DateTimeUtil.Year( A102FECabTmstFirma), DateTimeUtil.Month( A102FECabTmstFirma), DateTimeUtil.Day( A102FECabTmstFirma));
         AV11InstalacionFechaUltimoCierre = DateTimeUtil.DAdd( AV11InstalacionFechaUltimoCierre, -1);
         GX_msglist.addItem(context.localUtil.DToC( AV11InstalacionFechaUltimoCierre, 2, "/"));
         // Both branches stamp the closing with the server's current date and time.
         AV12InstalacionFechaHoraUltimoCierre = DateTimeUtil.ServerNow( context, "DEFAULT");
         /* Exiting from a For First loop. */
         if (true) break;
      }
      pr_default.close(2);
      // With no unsynchronized invoice in range, the closing date falls back to yesterday (Gx_date
      // minus one day) and AV18NuevoCierre is set to true.
      if ( AV25GXLvl20 == 0 )
      {
         AV18NuevoCierre = true;
         AV11InstalacionFechaUltimoCierre = DateTimeUtil.DAdd(Gx_date, -1);
         AV12InstalacionFechaHoraUltimoCierre = DateTimeUtil.ServerNow( context, "DEFAULT");
      }
      // The seven outputs are not read after the call. The closing date is sent as midnight of
      // that day. The code comes back as a decimal: Convert.ToInt16 rounds to the nearest even
      // number and throws OverflowException outside the short range.
      AV8O_WSInstalacionFinalizada.execute( AV10EmpresaRuc, AV19EmpresaInstalacionId, out  GXt_int1, out  GXt_int2, out  GXt_int3, out  GXt_int4, out  GXt_int5, out  GXt_int6, out  GXt_int7, DateTimeUtil.ResetTime( AV11InstalacionFechaUltimoCierre), AV12InstalacionFechaHoraUltimoCierre, out  AV13errorMsg, out  GXt_decimal9) ;
      AV14errCode = Convert.ToInt16(GXt_decimal9);
      // The service's error text is added to the message list.
      GX_msglist.addItem(AV13errorMsg);
      cleanup();
   }

   public void cleanup( )
   {
      // Commits the pending UPDATE from cursor 1 under the name ProcesoCerrarInstalacion, before
      // cursors and, for a standalone instance, connections are closed.
      context.CommitDataStores( "ProcesoCerrarInstalacion");
      CloseOpenCursors();
      if ( IsMain )
      {
         context.CloseConnections();
      }
      exitApplication();
   }

   public override void initialize( )
   {
      scmdbuf = "";
      P005C2_A1EmpresaId = new long[1] ;
      P005C2_A169EmpresaRUC = new long[1] ;
      P005C2_A323EmpresaInstalacionID = new String[] {""} ;
      A323EmpresaInstalacionID = "";
      AV19EmpresaInstalacionId = "";
      AV20fechaIni = DateTime.MinValue;
      Gx_date = DateTime.MinValue;
      P005C4_A1EmpresaId = new long[1] ;
      P005C4_A324FEFacturaSincronizada = new short[1] ;
      P005C4_n324FEFacturaSincronizada = new bool[] {false} ;
      P005C4_A102FECabTmstFirma = new DateTime[] {DateTime.MinValue} ;
      P005C4_n102FECabTmstFirma = new bool[] {false} ;
      P005C4_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
      P005C4_A3FECabId = new long[1] ;
      A102FECabTmstFirma = DateTime.MinValue;
      A2FEFechaAlta = DateTime.MinValue;
      AV11InstalacionFechaUltimoCierre = DateTime.MinValue;
      AV12InstalacionFechaHoraUltimoCierre = DateTime.MinValue;
      AV8O_WSInstalacionFinalizada = new SdtO_WSInstalacionFinalizada(context);
      AV13errorMsg = "";
      // Result arrays are listed per cursor in getResults' buf order; cursor 1 is an UPDATE and
      // gets an empty array because it returns no rows.
      pr_default = new DataStoreProvider(context, new procesocerrarinstalacion__default(),
         new Object[][] {
             new Object[] {
            P005C2_A1EmpresaId, P005C2_A169EmpresaRUC, P005C2_A323EmpresaInstalacionID
            }
            , new Object[] {
            }
            , new Object[] {
            P005C4_A1EmpresaId, P005C4_A324FEFacturaSincronizada, P005C4_n324FEFacturaSincronizada, P005C4_A102FECabTmstFirma, P005C4_n102FECabTmstFirma, P005C4_A2FEFechaAlta, P005C4_A3FECabId
            }
         }
      );
      // Today's date is read once here, so the search's upper bound and the fallback closing date
      // use the same day.
      Gx_date = DateTimeUtil.Today( context);
      context.Gx_err = 0;
   }

   protected void CloseOpenCursors( )
   {
   }

   private short AV25GXLvl20 ;
   private short A324FEFacturaSincronizada ;
   private short GXt_int1 ;
   private short GXt_int2 ;
   private short GXt_int3 ;
   private short GXt_int4 ;
   private short GXt_int5 ;
   private short GXt_int6 ;
   private short GXt_int7 ;
   private short AV14errCode ;
   private long AV17EmpresaId ;
   private long A1EmpresaId ;
   private long A169EmpresaRUC ;
   private long AV10EmpresaRuc ;
   private long A3FECabId ;
   private decimal GXt_decimal9 ;
   private String scmdbuf ;
   private DateTime A102FECabTmstFirma ;
   private DateTime AV12InstalacionFechaHoraUltimoCierre ;
   private DateTime AV20fechaIni ;
   private DateTime Gx_date ;
   private DateTime A2FEFechaAlta ;
   private DateTime AV11InstalacionFechaUltimoCierre ;
   private bool n324FEFacturaSincronizada ;
   private bool n102FECabTmstFirma ;
   private bool AV18NuevoCierre ;
   private String A323EmpresaInstalacionID ;
   private String AV19EmpresaInstalacionId ;
   private String AV13errorMsg ;
   private IGxDataStore dsDefault ;
   private IDataStoreProvider pr_default ;
   private long[] P005C2_A1EmpresaId ;
   private long[] P005C2_A169EmpresaRUC ;
   private String[] P005C2_A323EmpresaInstalacionID ;
   private long[] P005C4_A1EmpresaId ;
   private short[] P005C4_A324FEFacturaSincronizada ;
   private bool[] P005C4_n324FEFacturaSincronizada ;
   private DateTime[] P005C4_A102FECabTmstFirma ;
   private bool[] P005C4_n102FECabTmstFirma ;
   private DateTime[] P005C4_A2FEFechaAlta ;
   private long[] P005C4_A3FECabId ;
   private SdtO_WSInstalacionFinalizada AV8O_WSInstalacionFinalizada ;
}

public class procesocerrarinstalacion__default : DataStoreHelperBase, IDataStoreHelper
{
   public ICursor[] getCursors( )
   {
      cursorDefinitions();
      return new Cursor[] {
       new ForEachCursor(def[0])
      ,new UpdateCursor(def[1])
      ,new ForEachCursor(def[2])
     };
  }

  /// <summary>
  /// Static, so it is built once on the first getCursors call and shared by all instances.
  /// </summary>
  private static CursorDef[] def;
  private void cursorDefinitions( )
  {
     if ( def == null )
     {
       Object[] prmP005C2;
       // The company id is a long bound as Decimal(18,0) in all three statements.
       prmP005C2 = new Object[] {
       new Object[] {"@AV17EmpresaId",SqlDbType.Decimal,18,0}
       };
       Object[] prmP005C3;
       prmP005C3 = new Object[] {
       new Object[] {"@AV17EmpresaId",SqlDbType.Decimal,18,0}
       };
       Object[] prmP005C4;
       prmP005C4 = new Object[] {
       new Object[] {"@AV17EmpresaId",SqlDbType.Decimal,18,0} ,
       new Object[] {"@AV20fechaIni",SqlDbType.DateTime,8,0} ,
       new Object[] {"@Gx_date",SqlDbType.DateTime,8,0}
       };
       def= new CursorDef[] {
           new CursorDef("P005C2", "SELECT [EmpresaId], [EmpresaRUC], [EmpresaInstalacionID] FROM [Empresa] WITH (NOLOCK) WHERE [EmpresaId] = @AV17EmpresaId ORDER BY [EmpresaId] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP005C2,1,0,false,true )
          ,new CursorDef("P005C3", "UPDATE [FEFactura] SET [FEFacturaSincronizada]=1  WHERE ([EmpresaId] = @AV17EmpresaId and [FEFacturaSincronizada] = 0) AND ([FECabEstadoFactura] = 'ER' or [FECabEstadoFactura] = 'BE')", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, prmP005C3)
          ,new CursorDef("P005C4", "SELECT TOP 1 [EmpresaId], [FEFacturaSincronizada], [FECabTmstFirma], [FEFechaAlta], [FECabId] FROM [FEFactura] WITH (NOLOCK) WHERE ([EmpresaId] = @AV17EmpresaId and [FEFacturaSincronizada] = 0 and [FECabTmstFirma] >= @AV20fechaIni) AND ([FECabTmstFirma] < @Gx_date) ORDER BY [EmpresaId], [FEFacturaSincronizada], [FECabTmstFirma] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP005C4,1,0,true,true )
       };
    }
 }

 public void getResults( int cursor ,
                          IFieldGetter rslt ,
                          Object[] buf )
 {
    switch ( cursor )
    {
          case 0 :
             ((long[]) buf[0])[0] = rslt.getLong(1);
             ((long[]) buf[1])[0] = rslt.getLong(2);
             ((String[]) buf[2])[0] = rslt.getVarchar(3);
             return;
          // wasNull is read right after each nullable column, so the n-flags record whether
          // FEFacturaSincronizada and FECabTmstFirma were NULL; the other columns are read without
          // such a check.
          case 2 :
             ((long[]) buf[0])[0] = rslt.getLong(1);
             ((short[]) buf[1])[0] = rslt.getShort(2);
             ((bool[]) buf[2])[0] = rslt.wasNull(2);
             ((DateTime[]) buf[3])[0] = rslt.getGXDateTime(3);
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
          case 0 :
             stmt.SetParameter(1, (long)parms[0]);
             return;
          case 1 :
             stmt.SetParameter(1, (long)parms[0]);
             return;
          // Parameters follow the placeholder order in P005C4: company id, start date, then
          // today's date.
          case 2 :
             stmt.SetParameter(1, (long)parms[0]);
             stmt.SetParameter(2, (DateTime)parms[1]);
             stmt.SetParameter(3, (DateTime)parms[2]);
             return;
    }
 }

}
}
