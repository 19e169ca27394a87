using System;
using GeneXus.Application;
using GeneXus.Procedure;
namespace GeneXus.Programs
{
	/// <summary>
	/// Appends one line to debug.log in the working directory: the time, the program name and the
	/// text. prcdebugfile finds this class by name.
	/// </summary>
	public class aprcdebugfile : GXProcedure
	{
		public aprcdebugfile( IGxContext context )
		{
			this.context = context;
			IsMain = false;
		}

		public void execute( String aP0_progName ,
							 String aP1_Text )
		{
			this.AV2progName = aP0_progName;
			this.AV3Text = aP1_Text;
			initialize();
			executePrivate();
		}

		void executePrivate( )
		{
			System.IO.File.AppendAllText("debug.log", AV4FechaHora.ToString("yyyy-MM-dd HH:mm:ss") + " " + AV2progName + " " + AV3Text + Environment.NewLine);
			cleanup();
		}

		public void cleanup( )
		{
			exitApplication();
		}

		public override void initialize( )
		{
			AV4FechaHora = DateTime.Now;
			context.Gx_err = 0;
		}

		private String AV2progName ;
		private String AV3Text ;
		private DateTime AV4FechaHora ;
	}

}
