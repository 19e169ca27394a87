/*
 * Looks up one row of the Parametros table by its code and returns its ParametroValor, or an empty
 * string when no row matches. execute returns the value through an out parameter, and executeUdp
 * returns it directly; executeSubmit runs the lookup on a thread-pool worker. initialize must run
 * before executePrivate, since it creates the result arrays and the DataStoreProvider that binds
 * them to cursor 0 of prcgetparm__default. executePrivate opens that cursor, copies the first row
 * out of the arrays and then calls cleanup.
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
public class prcgetparm : GXProcedure
{
   /// <summary>
   /// Standalone use: it gets its own context and data stores, sets IsMain so cleanup closes the
   /// connections, and sets the default theme to Classic.
   /// </summary>
   public prcgetparm( )
   {
      context = new GxContext( );
      DataStoreUtil.LoadDataStores( context);
      dsDefault = context.GetDataStore("Default");
      IsMain = true;
      context.SetDefaultTheme("Classic");
   }

   public prcgetparm( IGxContext context )
   {
      this.context = context;
      IsMain = false;
      dsDefault = context.GetDataStore("Default");
   }

   public void release( )
   {
   }

   public void execute( string aP0_parametroCode ,
                        out string aP1_ParametroValor )
   {
      this.AV8parametroCode = aP0_parametroCode;
      this.AV9ParametroValor = "" ;
      initialize();
      executePrivate();
      aP1_ParametroValor=this.AV9ParametroValor;
   }

   public string executeUdp( string aP0_parametroCode )
   {
      this.AV8parametroCode = aP0_parametroCode;
      this.AV9ParametroValor = "" ;
      initialize();
      executePrivate();
      aP1_ParametroValor=this.AV9ParametroValor;
      return AV9ParametroValor ;
   }

   public void executeSubmit( string aP0_parametroCode ,
                              out string aP1_ParametroValor )
   {
      prcgetparm objprcgetparm;
      objprcgetparm = new prcgetparm();
      objprcgetparm.AV8parametroCode = aP0_parametroCode;
      objprcgetparm.AV9ParametroValor = "" ;
      objprcgetparm.context.SetSubmitInitialConfig(context);
      objprcgetparm.initialize();
      System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(executePrivateCatch), objprcgetparm);
      aP1_ParametroValor=this.AV9ParametroValor;
   }

   private void executePrivateCatch( object stateInfo )
   {
      try
      {
         ((prcgetparm)stateInfo).executePrivate();
      }
      catch ( Exception e )
      {
         GXUtil.SaveToEventLog("Design", e);
         throw (e);
      }
   }

   void executePrivate( )
   {
      // Flags that a row was read; it stays 0 when the query returns nothing, which selects the
      // empty-string branch below.
      AV12GXLvl1 = 0;
      /* Using cursor P000G2 */
      pr_default.execute(0, new Object[] {AV8parametroCode});
      // Only one pass happens, because the break below leaves after the first row; if several rows
      // shared a code, only the first in ParametroCode order would count.
      while ( (pr_default.getStatus(0) != 101) )
      {
         A162ParametroCode = P000G2_A162ParametroCode[0];
         A163ParametroValor = P000G2_A163ParametroValor[0];
         AV12GXLvl1 = 1;
         AV9ParametroValor = A163ParametroValor;
         /* Exiting from a For First loop. */
         if (true) break;
      }
      pr_default.close(0);
      if ( AV12GXLvl1 == 0 )
      {
         AV9ParametroValor = "" ;
      }
      cleanup();
   }

   public void cleanup( )
   {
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
      P000G2_A162ParametroCode = new String[] {""} ;
      P000G2_A163ParametroValor = new String[] {""} ;
      A162ParametroCode = "";
      A163ParametroValor = "";
      // The arrays are passed in the order getResults fills them: buf[0] receives column 1,
      // ParametroCode, and buf[1] receives column 2, ParametroValor.
      pr_default = new DataStoreProvider(context, new prcgetparm__default(),
         new Object[][] {
             new Object[] {
            P000G2_A162ParametroCode, P000G2_A163ParametroValor
            }
         }
      );
      context.Gx_err = 0;
   }

   protected void CloseOpenCursors( )
   {
   }

   private short AV12GXLvl1 ;
   private String scmdbuf ;
   private String AV8parametroCode ;
   private String AV9ParametroValor ;
   private String A162ParametroCode ;
   private String A163ParametroValor ;
   private IGxDataStore dsDefault ;
   private IDataStoreProvider pr_default ;
   private String[] P000G2_A162ParametroCode ;
   private String[] P000G2_A163ParametroValor ;
   private String aP1_ParametroValor ;
}

public class prcgetparm__default : DataStoreHelperBase, IDataStoreHelper
{
   public ICursor[] getCursors( )
   {
      cursorDefinitions();
      return new Cursor[] {
       new ForEachCursor(def[0])
     };
  }

  /// <summary>
  /// Static, so the cursor definitions are built on the first getCursors call and shared by every
  /// later instance.
  /// </summary>
  private static CursorDef[] def;
  private void cursorDefinitions( )
  {
     if ( def == null )
     {
       Object[] prmP000G2;
       // The code is bound as a VarChar of length 40 to the @AV8parametroCode placeholder.
       prmP000G2 = new Object[] {
       new Object[] {"@AV8parametroCode",SqlDbType.VarChar,40,0}
       };
       def= new CursorDef[] {
           new CursorDef("P000G2", "SELECT [ParametroCode], [ParametroValor] FROM [Parametros] WITH (NOLOCK) WHERE [ParametroCode] = @AV8parametroCode ORDER BY [ParametroCode] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP000G2,1,0,false,true )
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
             ((String[]) buf[0])[0] = rslt.getVarchar(1);
             ((String[]) buf[1])[0] = rslt.getVarchar(2);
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
             // Position 1 is the single placeholder of P000G2, and parms[0] is AV8parametroCode as
             // passed to pr_default.execute.
             stmt.SetParameter(1, (String)parms[0]);
             return;
    }
 }

}
}
