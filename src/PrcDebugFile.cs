/*
 * Hands a program name and a text to the class GeneXus.Programs.aprcdebugfile, which is loaded by
 * name through ClassLoader. execute runs it on the calling thread and executeSubmit runs it on a
 * thread-pool worker. Both paths set the two fields, call initialize and then executePrivate,
 * which invokes that class's execute method with this context and then runs cleanup.
 */
using System;
using System.Security;
using System.Xml.Serialization;
using GeneXus.Application;
using GeneXus.Metadata;
using GeneXus.Procedure;
using GeneXus.Utils;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Programs;
namespace GeneXus.Programs {
public class prcdebugfile : GXProcedure
{
   /// <summary>
   /// Standalone instance: it builds its own context and data stores and sets IsMain, so cleanup
   /// closes the connections it opened.
   /// </summary>
   public prcdebugfile( )
   {
      context = new GxContext( );
      DataStoreUtil.LoadDataStores( context);
      dsDefault = context.GetDataStore("Default");
      IsMain = true;
   }

   /// <summary>
   /// Runs inside a caller's context, and IsMain stays false so cleanup leaves the caller's
   /// connections open.
   /// </summary>
   public prcdebugfile( IGxContext context )
   {
      this.context = context;
      IsMain = false;
      dsDefault = context.GetDataStore("Default");
   }

   public void release( )
   {
   }

   public void execute( string aP0_progName ,
                        string aP1_Text )
   {
      this.AV2progName = aP0_progName;
      this.AV3Text = aP1_Text;
      initialize();
      executePrivate();
   }

   public void executeSubmit( string aP0_progName ,
                              string aP1_Text )
   {
      prcdebugfile objprcdebugfile;
      objprcdebugfile = new prcdebugfile();
      objprcdebugfile.AV2progName = aP0_progName;
      objprcdebugfile.AV3Text = aP1_Text;
      objprcdebugfile.context.SetSubmitInitialConfig(context);
      objprcdebugfile.initialize();
      // The new copy is queued instead of this instance, so the caller returns at once without
      // waiting for the call to finish.
      System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(executePrivateCatch), objprcdebugfile);
   }

   private void executePrivateCatch( object stateInfo )
   {
      try
      {
         ((prcdebugfile)stateInfo).executePrivate();
      }
      catch ( Exception e )
      {
         GXUtil.SaveToEventLog("Design", e);
         throw (e);
      }
   }

   void executePrivate( )
   {
      args = new Object[] {AV2progName,AV3Text} ;
      ClassLoader.Execute("aprcdebugfile","GeneXus.Programs.aprcdebugfile", new Object[] {context}, "execute", args);
      cleanup();
   }

   public void cleanup( )
   {
      CloseOpenCursors();
      if ( IsMain )
      {
         context.CloseConnections();
      }
   }

   public override void initialize( )
   {
      context.Gx_err = 0;
   }

   protected void CloseOpenCursors( )
   {
   }

   private string AV3Text ;
   private string AV2progName ;
   private IGxDataStore dsDefault ;
   private object[] args ;
}
}
