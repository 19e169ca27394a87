// Stand-in for the remote electronic-invoice sync service: a small SOAP 1.1 server on a loopback address that
// answers SubirDocumento, ConsultarDatosComprobanteV2 and InstalacionFinalizada and keeps, per RUC, what it was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace CfeServer
{
	public record Cierre(long EmpresaRUC, string EmpresaInstalacionID, DateTime FechaUltimoCierre, DateTime FechaHoraUltimoCierre);

	public class CfeService
	{
		private static readonly XNamespace ns = "cfe.facturacionElectronica.com.uy";
		private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private readonly HttpListener listener = new HttpListener();

		public Dictionary<long, Dictionary<string, string>> Documentos { get; } = new Dictionary<long, Dictionary<string, string>>();
		public List<Cierre> Cierres { get; } = new List<Cierre>();

		public CfeService(string address, int port)
		{
			listener.Prefixes.Add("http://" + address + ":" + port + "/");
		}

		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[1], out port))
			{
				Console.Error.WriteLine("Usage: CfeServer <loopback address> <port>");
				return 1;
			}
			new CfeService(args[0], port).Start();
			Console.WriteLine("CFE service stand-in listening on http://" + args[0] + ":" + port + "/");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		public void Start()
		{
			listener.Start();
			new Thread(serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
				{
					return;
				}
				XElement body;
				try
				{
					XElement request = XElement.Load(context.Request.InputStream).Element(soap + "Body").Elements().First();
					body = new XElement(ns + (request.Name.LocalName + "Response"), answer(request));
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					body = new XElement(soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
					Console.WriteLine("Fault: " + e.Message);
				}
				byte[] bytes = Encoding.UTF8.GetBytes(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", body)).ToString(SaveOptions.DisableFormatting));
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.OutputStream.Write(bytes);
				context.Response.Close();
			}
		}

		private object[] answer(XElement request)
		{
			long ruc = (long)request.Element(ns + "EmpresaRUC");
			switch (request.Name.LocalName)
			{
				case "SubirDocumento":
					return subirDocumento(ruc, (string)request.Element(ns + "ContenidoSobre"));
				case "ConsultarDatosComprobanteV2":
					return consultarDatosComprobante(ruc, (string)request.Element(ns + "ColFEFacturaIdUnico"));
				case "InstalacionFinalizada":
					return instalacionFinalizada(new Cierre(ruc, (string)request.Element(ns + "EmpresaInstalacionID"), (DateTime)request.Element(ns + "FechaUltimoCierre"), (DateTime)request.Element(ns + "FechaHoraUltimoCierre")));
			}
			throw new InvalidOperationException("Unknown operation " + request.Name.LocalName);
		}

		private object[] subirDocumento(long ruc, string sobre)
		{
			XElement envio;
			try
			{
				envio = XElement.Parse(sobre);
			}
			catch (XmlException e)
			{
				Console.WriteLine("SubirDocumento RUC " + ruc + ": envelope refused: " + e.Message);
				return new object[] { new XElement(ns + "outXML", ""), new XElement(ns + "ErrorMsg", e.Message), new XElement(ns + "Error", true) };
			}
			Dictionary<string, string> documentos;
			if (!Documentos.TryGetValue(ruc, out documentos))
			{
				Documentos[ruc] = documentos = new Dictionary<string, string>();
			}
			int cantidad = 0;
			foreach (XElement cfe in envio.Elements("CFE_Adenda"))
			{
				documentos[(string)cfe.Element("FEIDUnico")] = cfe.ToString(SaveOptions.DisableFormatting);
				cantidad++;
			}
			Console.WriteLine("SubirDocumento RUC " + ruc + ": " + cantidad + " CFE taken");
			return new object[] { new XElement(ns + "outXML", "<Recibidos>" + cantidad + "</Recibidos>"), new XElement(ns + "ErrorMsg", ""), new XElement(ns + "Error", false) };
		}

		private object[] consultarDatosComprobante(long ruc, string coleccion)
		{
			Dictionary<string, string> documentos;
			Documentos.TryGetValue(ruc, out documentos);
			XElement datos = new XElement(ns + "ConsultarDatosCFE", new XElement(ns + "CFE",
				XElement.Parse(coleccion).Elements("item").Select(item => new XElement(ns + "CFEItem",
					new XElement(ns + "FEFacturaIdUnico", item.Value),
					new XElement(ns + "Existe", documentos != null && documentos.ContainsKey(item.Value) ? 1 : 0)))));
			Console.WriteLine("ConsultarDatosComprobanteV2 RUC " + ruc + ": " + datos.Descendants(ns + "Existe").Count(e => e.Value == "1") + " of " + datos.Descendants(ns + "CFEItem").Count() + " held");
			return new object[] { new XElement(ns + "outXML", datos.ToString(SaveOptions.DisableFormatting)), new XElement(ns + "ErrorN", 0), new XElement(ns + "ErrorMsg", "") };
		}

		private object[] instalacionFinalizada(Cierre cierre)
		{
			short errCode = 0;
			string mensaje;
			if (string.IsNullOrWhiteSpace(cierre.EmpresaInstalacionID))
			{
				errCode = 1;
				mensaje = "Cierre rechazado: RUC " + cierre.EmpresaRUC + " sin ID de instalación";
			}
			else
			{
				Cierres.Add(cierre);
				mensaje = "Cierre registrado: RUC " + cierre.EmpresaRUC + ", instalación " + cierre.EmpresaInstalacionID + ", último cierre " + cierre.FechaUltimoCierre.ToString("yyyy-MM-dd") + ", a las " + cierre.FechaHoraUltimoCierre.ToString("yyyy-MM-dd HH:mm:ss");
			}
			Console.WriteLine("InstalacionFinalizada: " + mensaje);
			return Enumerable.Range(1, 7).Select(i => (object)new XElement(ns + ("Salida" + i), 0))
				.Concat(new object[] { new XElement(ns + "ErrorMsg", mensaje), new XElement(ns + "ErrCode", errCode) }).ToArray();
		}
	}
}
