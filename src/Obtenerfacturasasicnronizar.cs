/*
 * Collects up to ten unsynchronised invoices of one company into a single XML envelope string and
 * returns it with the company's RUC, the unique IDs of the invoices it added, and a flag saying
 * whether any were found. execute copies the arguments into fields, runs executePrivate, then
 * copies the ref values back out. executePrivate reads rows through cursor 0 of the helper class
 * below, whose SQL text is built at run time, and writes each row's unique ID back with update
 * cursors 1 or 2. Invoices with no unique ID get one built from installation ID, registration date
 * and header ID before the write. All updates are committed once after the loop, and the envelope
 * is closed last.
 */
using GeneXus.Application;
using GeneXus.Programs;
using System;
namespace GeneXus.Programs
{
	using System;
	using System.Data;
	using GeneXus.Data;
	using GeneXus.Data.NTier;
	using GeneXus.Procedure;
	using GeneXus.Utils;

	/// <summary>
	/// Each procedure variable is kept as a field so that execute, initialize and executePrivate
	/// share state; the P00662_ arrays are one-element buffers that the data store fills with the
	/// current row.
	/// </summary>
	public class obtenerfacturasasicnronizar : GXProcedure
	{
		/// <summary>
		/// Standalone constructor: builds its own context and loads the data stores, and IsMain set
		/// to true makes cleanup close the connections when the run ends.
		/// </summary>
		public obtenerfacturasasicnronizar( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores(context);
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Constructor for calls from another procedure: it reuses the caller's context, and IsMain
		/// false keeps cleanup from closing the caller's connections.
		/// </summary>
		public obtenerfacturasasicnronizar( IGxContext context )
		{
			this.context = context;
			IsMain = false;
			dsDefault = context.GetDataStore("Default");
		}

		public void release( )
		{
		}

		/// <summary>
		/// aP0_empresaid selects the company; the ref arguments carry results back. The collection
		/// passed in is appended to, not cleared, so any items already in it stay ahead of the new
		/// IDs.
		/// </summary>
		public void execute( long aP0_empresaid ,
							 ref long aP1_EmpresaRUC ,
							 ref String aP2_ContenidoSobre ,
							 ref IGxCollection aP3_ColFEFacturaIdUnico ,
							 ref bool aP4_existe )
		{
			this.AV8empresaid = aP0_empresaid;
			this.AV11EmpresaRUC = aP1_EmpresaRUC;
			this.AV10ContenidoSobre = aP2_ContenidoSobre;
			this.AV23ColFEFacturaIdUnico = aP3_ColFEFacturaIdUnico;
			this.AV13existe = aP4_existe;
			// initialize must run before executePrivate because it creates pr_default and the row
			// buffers that the loop reads.
			initialize();
			executePrivate();
			aP1_EmpresaRUC=this.AV11EmpresaRUC;
			aP2_ContenidoSobre=this.AV10ContenidoSobre;
			aP3_ColFEFacturaIdUnico=this.AV23ColFEFacturaIdUnico;
			aP4_existe=this.AV13existe;
		}

		/// <summary>
		/// Returns AV13existe, which executePrivate sets true once at least one invoice is added to
		/// the envelope.
		/// </summary>
		public bool executeUdp( long aP0_empresaid ,
								ref long aP1_EmpresaRUC ,
								ref String aP2_ContenidoSobre ,
								ref IGxCollection aP3_ColFEFacturaIdUnico )
		{
			execute(aP0_empresaid, ref aP1_EmpresaRUC, ref aP2_ContenidoSobre, ref aP3_ColFEFacturaIdUnico, ref aP4_existe);
			return AV13existe ;
		}

		/// <summary>
		/// Runs the work on a background task with a fresh instance configured from this context;
		/// the method returns without waiting for the task to finish.
		/// </summary>
		public void executeSubmit( long aP0_empresaid ,
								   ref long aP1_EmpresaRUC ,
								   ref String aP2_ContenidoSobre ,
								   ref IGxCollection aP3_ColFEFacturaIdUnico ,
								   ref bool aP4_existe )
		{
			obtenerfacturasasicnronizar objobtenerfacturasasicnronizar;
			objobtenerfacturasasicnronizar = new obtenerfacturasasicnronizar();
			objobtenerfacturasasicnronizar.AV8empresaid = aP0_empresaid;
			objobtenerfacturasasicnronizar.AV11EmpresaRUC = aP1_EmpresaRUC;
			objobtenerfacturasasicnronizar.AV10ContenidoSobre = aP2_ContenidoSobre;
			objobtenerfacturasasicnronizar.AV23ColFEFacturaIdUnico = aP3_ColFEFacturaIdUnico;
			objobtenerfacturasasicnronizar.AV13existe = aP4_existe;
			objobtenerfacturasasicnronizar.context.SetSubmitInitialConfig(context);
			objobtenerfacturasasicnronizar.initialize();
			System.Threading.Tasks.Task.Factory.StartNew( () => {objobtenerfacturasasicnronizar.executePrivateCatch( new Object[] {aP0_empresaid});}
			);
			aP1_EmpresaRUC=this.AV11EmpresaRUC;
			aP2_ContenidoSobre=this.AV10ContenidoSobre;
			aP3_ColFEFacturaIdUnico=this.AV23ColFEFacturaIdUnico;
			aP4_existe=this.AV13existe;
		}

		/// <summary>
		/// Used by the background task: any exception is written to the event log under "Design"
		/// and then rethrown.
		/// </summary>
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
			AV16FechaHoraActual = DateTimeUtil.ServerNow( context, "DEFAULT");
			new GeneXus.Programs.prcfechahoraastring(context ).execute(  AV16FechaHoraActual, out  GXt_char1) ;
			// Opens the envelope with a header whose receiver, emitter, ID and count fields are
			// fixed at 0 and whose Fecha holds the server time as text from prcfechahoraastring;
			// the closing tag is appended only at the end of executePrivate.
			AV10ContenidoSobre = "<EnvioCFE_Interno><Caratula><RutReceptor>0</RutReceptor><RUCEmisor>0</RUCEmisor><Idemisor>0</Idemisor><CantCFE>0</CantCFE><Fecha>" + StringUtil.Trim( GXt_char1) + "</Fecha></Caratula>";
			AV16FechaHoraActual = DateTimeUtil.ServerNow( context, "DEFAULT");
			new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "Sincronizando Facturas con Servidor") ;
			new GeneXus.Programs.prcgetparm(context ).execute(  "SINCRONIZARPARCIALES", out  GXt_char1) ;
			// The SINCRONIZARPARCIALES parameter arrives as text and is parsed to a number; only
			// the value 1 drops the state filter in conditional_P00662, so with any other value
			// invoices in state ER or BE are not read.
			AV29SincronizarParciales = (short)(NumberUtil.Val( GXt_char1, "."));
			// Stays 0 unless the loop body runs at least once; it is checked after the loop to
			// report that no invoice was found.
			AV33GXLvl11 = 0;
			// Supplies the values the dynamic SQL depends on, in the order getDynamicStatement
			// casts them for cursor 0; of these only AV29SincronizarParciales changes the SQL
			// text.
			pr_default.dynParam(0, new Object[]{ new Object[]{
												 AV29SincronizarParciales ,
												 A103FECabEstadoFactura ,
												 A1EmpresaId ,
												 AV8empresaid ,
												 A324FEFacturaSincronizada } ,
												 new int[] {2, 7, 10, 4, 4, 2, 10}
			});
			/* Using cursor P00662 */
			pr_default.execute(0, new Object[] {AV8empresaid});
			// Status 101 marks the end of the cursor. Rows come ordered by company, registration
			// date and header ID, so the oldest invoices fill the batch first.
			while ( (pr_default.getStatus(0) != 101) )
			{
				// Copies the current row out of the buffers filled by getResults; each n-prefixed
				// flag records whether that column was SQL NULL.
				A324FEFacturaSincronizada = P00662_A324FEFacturaSincronizada[0];
				n324FEFacturaSincronizada = P00662_n324FEFacturaSincronizada[0];
				A1EmpresaId = P00662_A1EmpresaId[0];
				A103FECabEstadoFactura = P00662_A103FECabEstadoFactura[0];
				n103FECabEstadoFactura = P00662_n103FECabEstadoFactura[0];
				A2FEFechaAlta = P00662_A2FEFechaAlta[0];
				A3FECabId = P00662_A3FECabId[0];
				A321FEFacturaIdUnico = P00662_A321FEFacturaIdUnico[0];
				n321FEFacturaIdUnico = P00662_n321FEFacturaIdUnico[0];
				A323EmpresaInstalacionID = P00662_A323EmpresaInstalacionID[0];
				A225FECabSuperaTope = P00662_A225FECabSuperaTope[0];
				n225FECabSuperaTope = P00662_n225FECabSuperaTope[0];
				A108FECAEFA = P00662_A108FECAEFA[0];
				n108FECAEFA = P00662_n108FECAEFA[0];
				A231FEHash = P00662_A231FEHash[0];
				n231FEHash = P00662_n231FEHash[0];
				A259FEQRLink = P00662_A259FEQRLink[0];
				n259FEQRLink = P00662_n259FEQRLink[0];
				A180FECorreoReceptor = P00662_A180FECorreoReceptor[0];
				n180FECorreoReceptor = P00662_n180FECorreoReceptor[0];
				A179FEAdenda = P00662_A179FEAdenda[0];
				n179FEAdenda = P00662_n179FEAdenda[0];
				A156FEXMLFirmadoSinSobre = P00662_A156FEXMLFirmadoSinSobre[0];
				n156FEXMLFirmadoSinSobre = P00662_n156FEXMLFirmadoSinSobre[0];
				A169EmpresaRUC = P00662_A169EmpresaRUC[0];
				AV33GXLvl11 = 1;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "Factura a sincronizar : ") ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "FEFecha Alta") ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  context.localUtil.DToC( A2FEFechaAlta, 2, "/")) ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "FECabId") ;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  StringUtil.Str( A3FECabId, 15, 0)) ;
				// The ID counts as missing when it is blank after trimming trailing spaces or when
				// the column was NULL.
				if ( String.IsNullOrEmpty(StringUtil.RTrim( A321FEFacturaIdUnico)) || P00662_n321FEFacturaIdUnico[0] )
				{
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "FEFacturaID Unico no esta asignado") ;
					// Builds the ID as I:<installation>F:<date>C:<header>; for installation "7"
					// and header 123 this gives "I:7F:<date>C:123", where the date part is the
					// DToC text with "/" as separator.
					A321FEFacturaIdUnico = "I:" + StringUtil.Trim( A323EmpresaInstalacionID) + "F:" + StringUtil.Trim( context.localUtil.DToC( A2FEFechaAlta, 2, "/")) + "C:" + StringUtil.Trim( StringUtil.Str( A3FECabId, 15, 0));
					// Clearing the null flag makes setParameters bind the new text instead of NULL
					// in the update.
					n321FEFacturaIdUnico = false;
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "Se asigna ID Unico el siguiente valor :") ;
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  A321FEFacturaIdUnico) ;
				}
				else
				{
					new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "El Id Unico ya fue asignado previamente") ;
				}
				// The counter starts at 0, so rows one to ten go into the envelope. When an
				// eleventh row is read the count is already 10: that row's ID is written through
				// cursor 1, the row is not added to the envelope or the ID list, and the loop
				// ends.
				if ( AV9cantidadFacturas == 10 )
				{
					pr_default.execute(1, new Object[] {n321FEFacturaIdUnico, A321FEFacturaIdUnico, A1EmpresaId, A2FEFechaAlta, A3FECabId});
					pr_default.close(1);
					dsDefault.SmartCacheProvider.SetUpdated("FEFactura") ;
					break;
				}
				else
				{
					AV9cantidadFacturas = (short)(AV9cantidadFacturas+1);
					// Appends one CFE_Adenda element. The signed XML and the hash are inserted
					// unchanged, while adenda, receiver mail and QR link are XML-escaped; the ID
					// is trimmed, FECAEFA is written as DToC text and FESuperaTope as a one-digit
					// number.
					AV10ContenidoSobre = AV10ContenidoSobre + "<CFE_Adenda>" + A156FEXMLFirmadoSinSobre + "<Adenda>" + System.Security.SecurityElement.Escape( A179FEAdenda) + "</Adenda><CorreoReceptor>" + System.Security.SecurityElement.Escape( A180FECorreoReceptor) + "</CorreoReceptor><FEIDUnico>" + StringUtil.Trim( A321FEFacturaIdUnico) + "</FEIDUnico><FEQRLink>" + System.Security.SecurityElement.Escape( A259FEQRLink) + "</FEQRLink><FEHASH>" + A231FEHash + "</FEHASH><FECAEFA>" + context.localUtil.DToC( A108FECAEFA, 2, "/") + "</FECAEFA><FESuperaTope>" + StringUtil.Str( A225FECabSuperaTope, 1, 0) + "</FESuperaTope><Estado>" + A103FECabEstadoFactura + "</Estado></CFE_Adenda>";
					// IDs are added in the same order as the elements in the envelope.
					AV23ColFEFacturaIdUnico.Add(A321FEFacturaIdUnico, 0);
					// Every row belongs to the one company joined in the query, so each row
					// supplies the same RUC.
					AV11EmpresaRUC = A169EmpresaRUC;
					AV13existe = true;
					// The ID is written back even when it already existed, so each row in the
					// envelope carries the ID that was sent. This procedure does not change
					// FEFacturaSincronizada, so these rows still match the query's filter on later
					// runs until that column changes.
					pr_default.execute(2, new Object[] {n321FEFacturaIdUnico, A321FEFacturaIdUnico, A1EmpresaId, A2FEFechaAlta, A3FECabId});
					pr_default.close(2);
					dsDefault.SmartCacheProvider.SetUpdated("FEFactura") ;
				}
				pr_default.readNext(0);
			}
			pr_default.close(0);
			// No row was read, so the flag is set false even if the caller passed true.
			if ( AV33GXLvl11 == 0 )
			{
				AV13existe = false;
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "No hay registros a procesar") ;
			}
			if ( AV13existe )
			{
				new GeneXus.Programs.prcdebugfile(context ).execute(  AV32Pgmname,  "existe") ;
			}
			// Commits all ID updates in one step after the loop; until then the rows read stay
			// under the UPDLOCK taken by the query.
			context.CommitDataStores( "ObtenerFacturasASicnronizar");
			// Added after the loop, so the envelope is closed whether it holds ten invoices or
			// none.
			AV10ContenidoSobre = AV10ContenidoSobre + "</EnvioCFE_Interno>";
			cleanup();
		}

		/// <summary>
		/// Runs at the end of executePrivate; only a standalone instance closes the connections.
		/// </summary>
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
		/// Resets every field and buffer before each run; the empty strings and DateTime.MinValue
		/// are starting values that the first row read replaces.
		/// </summary>
		public override void initialize( )
		{
			AV16FechaHoraActual = DateTime.MinValue;
			AV32Pgmname = "";
			GXt_char1 = "";
			scmdbuf = "";
			A103FECabEstadoFactura = "";
			P00662_A324FEFacturaSincronizada = new short[1] ;
			P00662_n324FEFacturaSincronizada = new bool[] {false} ;
			P00662_A1EmpresaId = new long[1] ;
			P00662_A103FECabEstadoFactura = new String[] {""} ;
			P00662_n103FECabEstadoFactura = new bool[] {false} ;
			P00662_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
			P00662_A3FECabId = new long[1] ;
			P00662_A321FEFacturaIdUnico = new String[] {""} ;
			P00662_n321FEFacturaIdUnico = new bool[] {false} ;
			P00662_A323EmpresaInstalacionID = new String[] {""} ;
			P00662_A225FECabSuperaTope = new short[1] ;
			P00662_n225FECabSuperaTope = new bool[] {false} ;
			P00662_A108FECAEFA = new DateTime[] {DateTime.MinValue} ;
			P00662_n108FECAEFA = new bool[] {false} ;
			P00662_A231FEHash = new String[] {""} ;
			P00662_n231FEHash = new bool[] {false} ;
			P00662_A259FEQRLink = new String[] {""} ;
			P00662_n259FEQRLink = new bool[] {false} ;
			P00662_A180FECorreoReceptor = new String[] {""} ;
			P00662_n180FECorreoReceptor = new bool[] {false} ;
			P00662_A179FEAdenda = new String[] {""} ;
			P00662_n179FEAdenda = new bool[] {false} ;
			P00662_A156FEXMLFirmadoSinSobre = new String[] {""} ;
			P00662_n156FEXMLFirmadoSinSobre = new bool[] {false} ;
			P00662_A169EmpresaRUC = new long[1] ;
			A2FEFechaAlta = DateTime.MinValue;
			A321FEFacturaIdUnico = "";
			A323EmpresaInstalacionID = "";
			A108FECAEFA = DateTime.MinValue;
			A231FEHash = "";
			A259FEQRLink = "";
			A180FECorreoReceptor = "";
			A179FEAdenda = "";
			A156FEXMLFirmadoSinSobre = "";
			// The buffer order must match the buf indexes 0 to 24 used in getResults; cursors 1
			// and 2 are updates and return no rows, so their buffer lists are empty.
			pr_default = new DataStoreProvider(context, new obtenerfacturasasicnronizar__default(),
				new Object[][] {
					new Object[] {
					P00662_A324FEFacturaSincronizada, P00662_n324FEFacturaSincronizada, P00662_A1EmpresaId, P00662_A103FECabEstadoFactura, P00662_n103FECabEstadoFactura, P00662_A2FEFechaAlta, P00662_A3FECabId, P00662_A321FEFacturaIdUnico, P00662_n321FEFacturaIdUnico, P00662_A323EmpresaInstalacionID,
					P00662_A225FECabSuperaTope, P00662_n225FECabSuperaTope, P00662_A108FECAEFA, P00662_n108FECAEFA, P00662_A231FEHash, P00662_n231FEHash, P00662_A259FEQRLink, P00662_n259FEQRLink, P00662_A180FECorreoReceptor, P00662_n180FECorreoReceptor,
					P00662_A179FEAdenda, P00662_n179FEAdenda, P00662_A156FEXMLFirmadoSinSobre, P00662_n156FEXMLFirmadoSinSobre, P00662_A169EmpresaRUC
					}
					, new Object[] {
					}
					, new Object[] {
					}
				}
			);
			/* GeneXus formulas. */
			AV32Pgmname = "ObtenerFacturasASicnronizar";
			context.Gx_err = 0;
		}

		private short AV29SincronizarParciales ;
		private short AV33GXLvl11 ;
		private short A324FEFacturaSincronizada ;
		private short A225FECabSuperaTope ;
		/// <summary>
		/// Counts invoices added to the envelope; executePrivate compares it with 10 to cap the
		/// batch.
		/// </summary>
		private short AV9cantidadFacturas ;
		private long AV8empresaid ;
		private long AV11EmpresaRUC ;
		private long A1EmpresaId ;
		private long A3FECabId ;
		private long A169EmpresaRUC ;
		private String AV32Pgmname ;
		private String GXt_char1 ;
		private String scmdbuf ;
		private String A103FECabEstadoFactura ;
		private DateTime AV16FechaHoraActual ;
		private DateTime A2FEFechaAlta ;
		private DateTime A108FECAEFA ;
		private bool AV13existe ;
		private bool n324FEFacturaSincronizada ;
		private bool n103FECabEstadoFactura ;
		private bool n321FEFacturaIdUnico ;
		private bool n225FECabSuperaTope ;
		private bool n108FECAEFA ;
		private bool n231FEHash ;
		private bool n259FEQRLink ;
		private bool n180FECorreoReceptor ;
		private bool n179FEAdenda ;
		private bool n156FEXMLFirmadoSinSobre ;
		/// <summary>
		/// The envelope being built; its final text is returned through aP2_ContenidoSobre.
		/// </summary>
		private String AV10ContenidoSobre ;
		private String A156FEXMLFirmadoSinSobre ;
		private String A321FEFacturaIdUnico ;
		private String A323EmpresaInstalacionID ;
		private String A231FEHash ;
		private String A259FEQRLink ;
		private String A180FECorreoReceptor ;
		private String A179FEAdenda ;
		private IGxDataStore dsDefault ;
		private long aP1_EmpresaRUC ;
		private String aP2_ContenidoSobre ;
		private IGxCollection aP3_ColFEFacturaIdUnico ;
		private bool aP4_existe ;
		private IDataStoreProvider pr_default ;
		private short[] P00662_A324FEFacturaSincronizada ;
		private bool[] P00662_n324FEFacturaSincronizada ;
		private long[] P00662_A1EmpresaId ;
		private String[] P00662_A103FECabEstadoFactura ;
		private bool[] P00662_n103FECabEstadoFactura ;
		private DateTime[] P00662_A2FEFechaAlta ;
		private long[] P00662_A3FECabId ;
		private String[] P00662_A321FEFacturaIdUnico ;
		private bool[] P00662_n321FEFacturaIdUnico ;
		private String[] P00662_A323EmpresaInstalacionID ;
		private short[] P00662_A225FECabSuperaTope ;
		private bool[] P00662_n225FECabSuperaTope ;
		private DateTime[] P00662_A108FECAEFA ;
		private bool[] P00662_n108FECAEFA ;
		private String[] P00662_A231FEHash ;
		private bool[] P00662_n231FEHash ;
		private String[] P00662_A259FEQRLink ;
		private bool[] P00662_n259FEQRLink ;
		private String[] P00662_A180FECorreoReceptor ;
		private bool[] P00662_n180FECorreoReceptor ;
		private String[] P00662_A179FEAdenda ;
		private bool[] P00662_n179FEAdenda ;
		private String[] P00662_A156FEXMLFirmadoSinSobre ;
		private bool[] P00662_n156FEXMLFirmadoSinSobre ;
		private long[] P00662_A169EmpresaRUC ;
		[ObjectCollection(ItemType=typeof( String ))]
		private IGxCollection AV23ColFEFacturaIdUnico ;
	}

	/// <summary>
	/// Supplies the SQL, parameter types and result mapping for the three cursors used above: 0
	/// reads pending invoices, while 1 and 2 both update FEFacturaIdUnico with the same statement.
	/// </summary>
	public class obtenerfacturasasicnronizar__default : DataStoreHelperBase, IDataStoreHelper
	{
		/// <summary>
		/// Builds the query for cursor 0: invoices of the company with FEFacturaSincronizada equal
		/// to 0, joined to Empresa for installation ID and RUC. When AV29SincronizarParciales is
		/// not 1, invoices in state ER or BE are excluded while a NULL state is kept. The company
		/// ID reaches the SQL only as a bound parameter.
		/// </summary>
		protected Object[] conditional_P00662( IGxContext context ,
											   short AV29SincronizarParciales ,
											   String A103FECabEstadoFactura ,
											   long A1EmpresaId ,
											   long AV8empresaid ,
											   short A324FEFacturaSincronizada )
		{
			String scmdbuf;
			// UPDLOCK on FEFactura holds the rows read for the updates made in the same
			// transaction; NOLOCK lets the Empresa join read without taking shared locks.
			scmdbuf = "SELECT T1.[FEFacturaSincronizada], T1.[EmpresaId], T1.[FECabEstadoFactura], T1.[FEFechaAlta], T1.[FECabId], T1.[FEFacturaIdUnico], T2.[EmpresaInstalacionID], T1.[FECabSuperaTope], T1.[FECAEFA], T1.[FEHash], T1.[FEQRLink], T1.[FECorreoReceptor], T1.[FEAdenda], T1.[FEXMLFirmadoSinSobre], T2.[EmpresaRUC] FROM [FEFactura] T1 WITH (UPDLOCK) INNER JOIN [Empresa] T2 WITH (NOLOCK) ON T2.[EmpresaId] = T1.[EmpresaId] WHERE (T1.[EmpresaId] = @AV8empresaid and T1.[FEFacturaSincronizada] = 0)";
			if ( AV29SincronizarParciales != 1 )
			{
				scmdbuf = scmdbuf + " and (T1.[FECabEstadoFactura] IS NULL or Not (T1.[FECabEstadoFactura] = 'ER' or T1.[FECabEstadoFactura] = 'BE'))";
			}
			scmdbuf = scmdbuf + " ORDER BY T1.[EmpresaId], T1.[FEFechaAlta], T1.[FECabId]";
			return new Object[] {scmdbuf} ;
		}

		/// <summary>
		/// Only cursor 0 has dynamic SQL; the casts require dynConstraints to hold values of
		/// exactly these types, in the order dynParam passes them in executePrivate.
		/// </summary>
		public override Object[] getDynamicStatement( int cursor ,
													  IGxContext context ,
													  Object[] dynConstraints )
		{
			switch ( cursor )
			{
				case 0 :
					return conditional_P00662(context, (short)dynConstraints[0] , (String)dynConstraints[1] , (long)dynConstraints[2] , (long)dynConstraints[3] , (short)dynConstraints[4] );
			}
			return base.getDynamicStatement(cursor, context, dynConstraints);
		}

		/// <summary>
		/// The position of each cursor here is the number passed to pr_default.execute: 0 is the
		/// row loop, 1 and 2 are the updates.
		/// </summary>
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new Cursor[] {
			  new ForEachCursor(def[0])
			 ,new UpdateCursor(def[1])
			 ,new UpdateCursor(def[2])
			};
		}

		private static CursorDef[] def;
		/// <summary>
		/// The definitions are built once and kept in a static field, so every instance of this
		/// helper uses the same array.
		/// </summary>
		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				 Object[] prmP00662;
				 prmP00662 = new Object[] {
				new Object[] {"@AV8empresaid",SqlDbType.Decimal,18,0}
				} ;
				 // Both update cursors use this one parameter list, in the order setParameters
				 // binds them.
				 Object[] prmP00663;
				 prmP00663 = new Object[] {
				new Object[] {"@FEFacturaIdUnico",SqlDbType.VarChar,200,0} ,
				new Object[] {"@EmpresaId",SqlDbType.Decimal,18,0} ,
				new Object[] {"@FEFechaAlta",SqlDbType.DateTime,8,0} ,
				new Object[] {"@FECabId",SqlDbType.Decimal,15,0}
				} ;
				 def= new CursorDef[] {
					new CursorDef("P00662", "scmdbuf",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00662,1, GxCacheFrequency.OFF,true,false )
					,new CursorDef("P00663", "UPDATE [FEFactura] SET [FEFacturaIdUnico]=@FEFacturaIdUnico  WHERE [EmpresaId] = @EmpresaId AND [FEFechaAlta] = @FEFechaAlta AND [FECabId] = @FECabId", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,prmP00663)
					,new CursorDef("P00664", "UPDATE [FEFactura] SET [FEFacturaIdUnico]=@FEFacturaIdUnico  WHERE [EmpresaId] = @EmpresaId AND [FEFechaAlta] = @FEFechaAlta AND [FECabId] = @FECabId", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,prmP00663)
				};
			}
		}

		/// <summary>
		/// Copies the current row of cursor 0 into the buffers bound in initialize; column numbers
		/// follow the SELECT list, and after each nullable column wasNull sets the matching flag.
		/// EmpresaId, FEFechaAlta, FECabId, EmpresaInstalacionID and EmpresaRUC are read without a
		/// null flag.
		/// </summary>
		public void getResults( int cursor ,
								IFieldGetter rslt ,
								Object[] buf )
		{
			switch ( cursor )
			{
				case 0 :
					((short[]) buf[0])[0] = rslt.getShort(1);
					((bool[]) buf[1])[0] = rslt.wasNull(1);
					((long[]) buf[2])[0] = rslt.getLong(2);
					((String[]) buf[3])[0] = rslt.getVarchar(3);
					((bool[]) buf[4])[0] = rslt.wasNull(3);
					((DateTime[]) buf[5])[0] = rslt.getGXDate(4);
					((long[]) buf[6])[0] = rslt.getLong(5);
					((String[]) buf[7])[0] = rslt.getVarchar(6);
					((bool[]) buf[8])[0] = rslt.wasNull(6);
					((String[]) buf[9])[0] = rslt.getVarchar(7);
					((short[]) buf[10])[0] = rslt.getShort(8);
					((bool[]) buf[11])[0] = rslt.wasNull(8);
					((DateTime[]) buf[12])[0] = rslt.getGXDate(9);
					((bool[]) buf[13])[0] = rslt.wasNull(9);
					((String[]) buf[14])[0] = rslt.getVarchar(10);
					((bool[]) buf[15])[0] = rslt.wasNull(10);
					((String[]) buf[16])[0] = rslt.getVarchar(11);
					((bool[]) buf[17])[0] = rslt.wasNull(11);
					((String[]) buf[18])[0] = rslt.getVarchar(12);
					((bool[]) buf[19])[0] = rslt.wasNull(12);
					((String[]) buf[20])[0] = rslt.getVarchar(13);
					((bool[]) buf[21])[0] = rslt.wasNull(13);
					((String[]) buf[22])[0] = rslt.getVarchar(14);
					((bool[]) buf[23])[0] = rslt.wasNull(14);
					((long[]) buf[24])[0] = rslt.getLong(15);
					return;
			}
		}

		/// <summary>
		/// Cursor 0 binds only the company ID. Cursors 1 and 2 bind the ID, or SQL NULL when its
		/// null flag is set, followed by the key columns EmpresaId, FEFechaAlta and FECabId.
		/// </summary>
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
				case 2 :
					// parms[0] is the n321FEFacturaIdUnico flag passed first by executePrivate;
					// when it is true, the ID in parms[1] is not used.
					if ( (bool)parms[0] )
					{
						stmt.setNull( 1 , SqlDbType.VarChar );
					}
					else
					{
						stmt.SetParameter(1, (String)parms[1]);
					}
					stmt.SetParameter(2, (long)parms[2]);
					stmt.SetParameter(3, (DateTime)parms[3]);
					stmt.SetParameter(4, (long)parms[4]);
					return;
			}
		}

	}

}
