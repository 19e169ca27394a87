/*
 * Sends the CFE service's three operations as SOAP 1.1 POSTs and unpacks their answers. Each
 * operation class wraps its arguments as child elements in the service namespace and passes them
 * to call. call reads the URL from the parameters on every request, posts the envelope through one
 * HttpClient shared by all instances and returns the operation's Response element. The caller then
 * casts that element's children back into its ref and out parameters.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using GeneXus.Application;
namespace GeneXus.Programs
{
	/// <summary>
	/// Base of the CFE service's clients: posts one SOAP 1.1 operation to the address in Parametros
	/// 'URLWS' and gives back the answer's element.
	/// </summary>
	public abstract class SdtO_WSClient
	{
		protected static readonly XNamespace ns = "cfe.facturacionElectronica.com.uy";
		private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
		/// <summary>
		/// This one static instance serves every client object and every operation, so connections
		/// can be reused across calls.
		/// </summary>
		private static readonly HttpClient client = new HttpClient();
		protected IGxContext context;

		protected SdtO_WSClient( IGxContext context )
		{
			this.context = context;
		}

		protected XElement call( String operation ,
								 params Object[] fields )
		{
			String url;
			// The URL is looked up per call, so a change to URLWS takes effect on the next
			// operation without a new client object.
			new GeneXus.Programs.prcgetparm(context ).execute(  "URLWS", out  url) ;
			XElement envelope = new XElement(soap + "Envelope", new XElement(soap + "Body", new XElement(ns + operation, fields)));
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
			// The SOAPAction header is the namespace, a slash and the operation name, wrapped in
			// double quotes. For SubirDocumento it reads
			// "cfe.facturacionElectronica.com.uy/SubirDocumento".
			request.Headers.Add("SOAPAction", "\"" + ns.NamespaceName + "/" + operation + "\"");
			request.Content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
			using HttpResponseMessage response = client.Send(request);
			// A non-success status throws HttpRequestException here, before any answer field is
			// read, and so does a refused connection in Send above. Callers therefore see an
			// exception rather than an error field.
			response.EnsureSuccessStatusCode();
			// A missing Body throws here. A missing Response element gives null, and the caller
			// then fails on its first field.
			return XElement.Load(response.Content.ReadAsStream()).Element(soap + "Body").Element(ns + (operation + "Response"));
		}
	}

	public class SdtO_WSSubirDocumento : SdtO_WSClient
	{
		public SdtO_WSSubirDocumento( IGxContext context ) : base(context)
		{
		}

		public void execute( long aP0_EmpresaRUC ,
							 String aP1_ContenidoSobre ,
							 ref String aP2_outXML ,
							 ref String aP3_ErrorMsg ,
							 ref bool aP4_Error )
		{
			XElement result = call("SubirDocumento", new XElement(ns + "EmpresaRUC", aP0_EmpresaRUC), new XElement(ns + "ContenidoSobre", aP1_ContenidoSobre));
			aP2_outXML = (String)result.Element(ns + "outXML");
			aP3_ErrorMsg = (String)result.Element(ns + "ErrorMsg");
			// The bool cast throws if Error is absent, while a missing outXML or ErrorMsg only
			// gives null.
			aP4_Error = (bool)result.Element(ns + "Error");
		}
	}

	public class SdtO_WSConsultarDatosComprobanteV2 : SdtO_WSClient
	{
		public SdtO_WSConsultarDatosComprobanteV2( IGxContext context ) : base(context)
		{
		}

		public void execute( ref long aP0_EmpresaRUC ,
							 ref String aP1_ColFEFacturaIdUnico ,
							 ref String aP2_outXML ,
							 ref short aP3_ErrorN ,
							 ref String aP4_ErrorMsg )
		{
			XElement result = call("ConsultarDatosComprobanteV2", new XElement(ns + "EmpresaRUC", aP0_EmpresaRUC), new XElement(ns + "ColFEFacturaIdUnico", aP1_ColFEFacturaIdUnico));
			aP2_outXML = (String)result.Element(ns + "outXML");
			// The short cast throws if ErrorN is absent, so the answer must carry it even when
			// there is no error.
			aP3_ErrorN = (short)result.Element(ns + "ErrorN");
			aP4_ErrorMsg = (String)result.Element(ns + "ErrorMsg");
		}
	}

	public class SdtO_WSInstalacionFinalizada : SdtO_WSClient
	{
		public SdtO_WSInstalacionFinalizada( IGxContext context ) : base(context)
		{
		}

		public void execute( long aP0_EmpresaRUC ,
							 String aP1_EmpresaInstalacionID ,
							 out short aP2_Salida1 ,
							 out short aP3_Salida2 ,
							 out short aP4_Salida3 ,
							 out short aP5_Salida4 ,
							 out short aP6_Salida5 ,
							 out short aP7_Salida6 ,
							 out short aP8_Salida7 ,
							 DateTime aP9_FechaUltimoCierre ,
							 DateTime aP10_FechaHoraUltimoCierre ,
							 out String aP11_ErrorMsg ,
							 out decimal aP12_ErrCode )
		{
			// XElement writes both DateTime values in XML Schema date-time form, which keeps their
			// Kind.
			XElement result = call("InstalacionFinalizada", new XElement(ns + "EmpresaRUC", aP0_EmpresaRUC), new XElement(ns + "EmpresaInstalacionID", aP1_EmpresaInstalacionID), new XElement(ns + "FechaUltimoCierre", aP9_FechaUltimoCierre), new XElement(ns + "FechaHoraUltimoCierre", aP10_FechaHoraUltimoCierre));
			aP2_Salida1 = (short)result.Element(ns + "Salida1");
			aP3_Salida2 = (short)result.Element(ns + "Salida2");
			aP4_Salida3 = (short)result.Element(ns + "Salida3");
			aP5_Salida4 = (short)result.Element(ns + "Salida4");
			aP6_Salida5 = (short)result.Element(ns + "Salida5");
			aP7_Salida6 = (short)result.Element(ns + "Salida6");
			aP8_Salida7 = (short)result.Element(ns + "Salida7");
			aP11_ErrorMsg = (String)result.Element(ns + "ErrorMsg");
			// Each of these explicit casts throws if its element is missing, so an answer lacking
			// any Salida or ErrCode aborts the call.
			aP12_ErrCode = (decimal)result.Element(ns + "ErrCode");
		}
	}

}
