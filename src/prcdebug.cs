/*
 * Passes the given text on to prcdebugfile along with the fixed program name PrcDebug. initialize
 * sets that name, so it has to run before executePrivate does.
 */
using System;
using GeneXus.Application;
using GeneXus.Procedure;
namespace GeneXus.Programs
{
	/// <summary>
	/// Hands a text on to prcdebugfile under this procedure's own program name.
	/// </summary>
	public class prcdebug : GXProcedure
	{
		public prcdebug( IGxContext context )
		{
			this.context = context;
			IsMain = false;
		}

		public void execute( String aP0_Text )
		{
			this.AV8Text = aP0_Text;
			initialize();
			executePrivate();
		}

		void executePrivate( )
		{
			new GeneXus.Programs.prcdebugfile(context ).execute(  AV9Pgmname,  AV8Text) ;
			cleanup();
		}

		public void cleanup( )
		{
			exitApplication();
		}

		public override void initialize( )
		{
			AV9Pgmname = "PrcDebug";
			context.Gx_err = 0;
		}

		private String AV8Text ;
		private String AV9Pgmname ;
	}

}
