/*
 * Runs one synchronisation round for a company: obtenerfacturasasicnronizar gathers a batch of
 * pending invoices, SdtO_WSSubirDocumento uploads the envelope, and
 * SdtO_WSConsultarDatosComprobanteV2 queries the invoices by unique ID, with the parsed answer
 * passed to actualizarfacturassincronizadas. Nothing is uploaded or queried when the batch is
 * empty. When the update step returns pendientes as false, the procedure calls itself for the same
 * company in the same context. Rounds stop once the batch is empty, the query returns an error, or
 * pendientes comes back true.
 */
using GeneXus.Application;
using GeneXus.Programs;
using System;
namespace GeneXus.Programs
{
	using System;
	using GeneXus.Data.NTier;
	using GeneXus.Procedure;
	using GeneXus.Utils;

	public class procesosincronizarcomprobantes : GXProcedure
	{
		public procesosincronizarcomprobantes( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores(context);
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Used for the nested round at the end of executePrivate: it shares the caller's context,
		/// and IsMain false keeps cleanup from closing the shared connections.
		/// </summary>
		public procesosincronizarcomprobantes( IGxContext context )
		{
			this.context = context;
			IsMain = false;
		}

		public void release( )
		{
		}

		/// <summary>
		/// initialize must run first because it creates the web-service objects and the empty ID
		/// collection that executePrivate uses.
		/// </summary>
		public void execute( long aP0_empresaid )
		{
			this.AV23empresaid = aP0_empresaid;
			initialize();
			executePrivate();
		}

		/// <summary>
		/// Starts the round on a background task with a new instance and returns without waiting
		/// for it.
		/// </summary>
		public void executeSubmit( long aP0_empresaid )
		{
			procesosincronizarcomprobantes objprocesosincronizarcomprobantes;
			objprocesosincronizarcomprobantes = new procesosincronizarcomprobantes();
			objprocesosincronizarcomprobantes.AV23empresaid = aP0_empresaid;
			objprocesosincronizarcomprobantes.context.SetSubmitInitialConfig(context);
			objprocesosincronizarcomprobantes.initialize();
			System.Threading.Tasks.Task.Factory.StartNew( () => {objprocesosincronizarcomprobantes.executePrivateCatch( new Object[] {aP0_empresaid});}
			);
		}

		private void executePrivateCatch( Object[] stateInfo )
		{
			try
			{
				executePrivate();
			}
			catch ( Exception e )
			{
				GXUtil.SaveToEventLog("Design", e);
				throw e;
			}
		}

		void executePrivate( )
		{
			// The empty collection from initialize receives the batch IDs; the envelope, RUC and
			// found flag come back through the other ref arguments.
			new GeneXus.Programs.obtenerfacturasasicnronizar(context ).execute(  AV23empresaid, ref  AV20EmpresaRUC, ref  AV18ContenidoSobre, ref  AV25ColFEFacturaIdUnico, ref  AV21existe) ;
			if ( AV21existe )
			{
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "Existe") ;
				// An upload failure is only logged; the query below still runs.
				AV14O_WSSubirDocumento.execute(  AV20EmpresaRUC,  AV18ContenidoSobre, ref  AV16outXML, ref  AV11SincErrorMsg, ref  AV15error) ;
				if ( ! AV15error )
				{
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "Sincronizando en forma correcta") ;
				}
				else
				{
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "Error en sincronización") ;
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  AV11SincErrorMsg) ;
				}
			}
			// Starts as true and is passed by ref to actualizarfacturassincronizadas, whose
			// returned value decides whether another round runs.
			AV24pendientes = true;
			new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "WSConsulta Comprobantes") ;
			new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "Collecion Comprobantes") ;
			new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  AV25ColFEFacturaIdUnico.ToXml(false, true, "Collection", "")) ;
			if ( AV21existe )
			{
				// The IDs are sent as a Collection XML document, built with the same ToXml call
				// used for the log entries.
				GXt_char1 = AV25ColFEFacturaIdUnico.ToXml(false, true, "Collection", "");
				AV29O_WSConsultarDatosComprobante.execute(ref  AV20EmpresaRUC, ref  GXt_char1, ref  AV16outXML, ref  AV30errorN, ref  AV11SincErrorMsg) ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "Consulta :") ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  AV25ColFEFacturaIdUnico.ToXml(false, true, "Collection", "")) ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "OUTXML") ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  AV16outXML) ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "ConsultaDATOSCFE") ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  AV26ConsultarDatosCFE.ToXml(false, true, "ConsultarDatosCFE", "cfe.facturacionElectronica.com.uy")) ;
				// A non-zero errorN is logged and ends the round without parsing outXML.
				if ( AV30errorN != 0 )
				{
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  "Error en consulta") ;
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV40Pgmname,  AV11SincErrorMsg) ;
				}
				else
				{
					// The answer XML fills the ConsultarDatosCFE object that
					// actualizarfacturassincronizadas receives and may change.
					AV26ConsultarDatosCFE.FromXml(AV16outXML, "");
					new GeneXus.Programs.actualizarfacturassincronizadas(context ).execute(  AV23empresaid, ref  AV26ConsultarDatosCFE, ref  AV24pendientes) ;
					if ( ! AV24pendientes )
					{
						// Another round for the same company, sharing this context; it starts
						// again from obtenerfacturasasicnronizar.
						new GeneXus.Programs.procesosincronizarcomprobantes(context).execute(  AV23empresaid) ;
					}
				}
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

		protected void CloseOpenCursors( )
		{
		}

		/// <summary>
		/// Creates the web-service and data objects fresh for each run; the program name set here
		/// labels every prcdebugfile entry.
		/// </summary>
		public override void initialize( )
		{
			AV18ContenidoSobre = "";
			AV25ColFEFacturaIdUnico = new GxSimpleCollection();
			AV40Pgmname = "";
			AV14O_WSSubirDocumento = new SdtO_WSSubirDocumento(context);
			AV16outXML = "";
			AV11SincErrorMsg = "";
			AV29O_WSConsultarDatosComprobante = new SdtO_WSConsultarDatosComprobanteV2(context);
			GXt_char1 = "";
			AV26ConsultarDatosCFE = new SdtConsultarDatosCFE(context);
			/* GeneXus formulas. */
			AV40Pgmname = "ProcesoSincronizarComprobantes";
			context.Gx_err = 0;
		}

		private short AV30errorN ;
		private long AV23empresaid ;
		private long AV20EmpresaRUC ;
		private String AV40Pgmname ;
		private String GXt_char1 ;
		private bool AV21existe ;
		private bool AV15error ;
		private bool AV24pendientes ;
		private String AV18ContenidoSobre ;
		private String AV16outXML ;
		private String AV11SincErrorMsg ;
		private SdtConsultarDatosCFE AV26ConsultarDatosCFE ;
		[ObjectCollection(ItemType=typeof( String ))]
		private IGxCollection AV25ColFEFacturaIdUnico ;
		private SdtO_WSSubirDocumento AV14O_WSSubirDocumento ;
		private SdtO_WSConsultarDatosComprobanteV2 AV29O_WSConsultarDatosComprobante ;
	}

}
