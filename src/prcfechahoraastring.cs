/*
 * Turns a date-time into a fixed sortable text and hands it back through the out parameter once
 * executePrivate has filled the field.
 */
using System;
using GeneXus.Application;
using GeneXus.Procedure;
namespace GeneXus.Programs
{
	/// <summary>
	/// Formats a date-time as yyyy-MM-ddTHH:mm:ss, the form of the envelope's Fecha.
	/// </summary>
	public class prcfechahoraastring : GXProcedure
	{
		public prcfechahoraastring( IGxContext context )
		{
			this.context = context;
			IsMain = false;
		}

		public void execute( DateTime aP0_FechaHora ,
							 out String aP1_FechaHoraString )
		{
			this.AV8FechaHora = aP0_FechaHora;
			this.AV9FechaHoraString = "" ;
			initialize();
			executePrivate();
			aP1_FechaHoraString=this.AV9FechaHoraString;
		}

		void executePrivate( )
		{
			// The quoted T is literal, and the invariant culture fixes the digits and separators
			// whatever the machine's locale. Fractions of a second and any time zone are dropped.
			AV9FechaHoraString = AV8FechaHora.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			cleanup();
		}

		public void cleanup( )
		{
			exitApplication();
		}

		public override void initialize( )
		{
			context.Gx_err = 0;
		}

		private DateTime AV8FechaHora ;
		private String AV9FechaHoraString ;
	}

}
