/*
 * Runs both batch jobs end to end against a local CfeService and a TestDatabase. xUnit builds a
 * new JobTests for each test, so every test gets a fresh database and a service on a free loopback
 * port. That service's URL is stored as the URLWS parameter, which sends the jobs' SOAP calls to
 * it, and Dispose stops the service and drops the database. Tests call Program.Main or a procedure
 * directly, then check the invoices' Sincronizada flags, what the service stored and the captured
 * console output.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CfeServer;
using GeneXus.Programs;
using Xunit;

namespace Tests
{
	public class JobTests : IDisposable
	{
		private readonly TestDatabase db = new TestDatabase();
		private readonly CfeService servicio;
		private readonly string url;

		public JobTests()
		{
			// Binding port 0 makes the system choose a free port. The number is read back and the
			// listener released so CfeService can bind that port.
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			int port = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			servicio = new CfeService("127.0.0.1", port);
			servicio.Start();
			url = "http://127.0.0.1:" + port + "/";
			// The jobs take the service address from this row, so every SOAP call made during a
			// test reaches this test's own service.
			db.Execute("INSERT INTO Parametros VALUES ('URLWS', @p0)", url);
		}

		public void Dispose()
		{
			servicio.Stop();
			db.Dispose();
		}

		[Fact]
		public void SincronizarUploadsAllButErOverTwoPasses()
		{
			for (long cabId = 1; cabId <= 12; cabId++)
			{
				// Invoice 7 gets state ER and all others OK, so exactly eleven of the twelve are
				// expected to end up synchronized.
				db.Factura(cabId, cabId == 7 ? "ER" : "OK");
			}

			string salida = Capture.Output(() => Assert.Equal(0, Program.Main(new[] { "sincronizar", "1" })));

			// The service prints one line per SubirDocumento it handles, so this requires the job
			// to upload in exactly two calls.
			Assert.Equal(2, Regex.Matches(salida, "^SubirDocumento", RegexOptions.Multiline).Count);
			Assert.Equal(11L, db.Scalar("SELECT COUNT(*) FROM FEFactura WHERE FEFacturaSincronizada = 1"));
			Assert.Equal(0, db.Sincronizada(7));
			// The service must hold exactly the unique IDs of every invoice but 7, under the RUC
			// it recorded for company 1's uploads.
			Assert.Equal(Enumerable.Range(1, 12).Where(i => i != 7).Select(i => db.IdUnico(i)).OrderBy(id => id), servicio.Documentos[210000000012].Keys.OrderBy(id => id));
		}

		[Fact]
		public void SincronizarSendsAdendaMailAndQrLinkAsText()
		{
			db.Factura(1);
			// The values contain &, < and >, so the checks below show they travel as escaped text
			// inside the envelope rather than as markup.
			db.Execute("UPDATE FEFactura SET FEAdenda = 'Ruta 5 & Av. Italia <km 12>', FECorreoReceptor = 'Ana <ana@ejemplo.uy>', FEQRLink = 'https://qr.uy/cfe?ruc=210000000012&nro=1'");

			Capture.Output(() => Assert.Equal(0, Program.Main(new[] { "sincronizar", "1" })));

			Assert.Equal(1, db.Sincronizada(1));
			XElement enviado = XElement.Parse(servicio.Documentos[210000000012][db.IdUnico(1)]);
			// Each field is read back from the CFE_Adenda XML the service stored and must equal
			// the original text exactly.
			Assert.Equal(new[] { "Ruta 5 & Av. Italia <km 12>", "Ana <ana@ejemplo.uy>", "https://qr.uy/cfe?ruc=210000000012&nro=1" }, new[] { "Adenda", "CorreoReceptor", "FEQRLink" }.Select(campo => (string)enviado.Element(campo)));
		}

		[Fact]
		public void SincronizarStopsAndLogsWhenTheStatusQueryFails()
		{
			db.Factura(1);
			// The regular service is stopped and a bare listener on the same URL answers two
			// canned replies in order: a successful upload, then a status query with ErrorN 2.
			servicio.Stop();
			HttpListener falla = new HttpListener();
			falla.Prefixes.Add(url);
			falla.Start();
			Task.Run(() =>
			{
				foreach (string respuesta in new[] { "<SubirDocumentoResponse xmlns='cfe.facturacionElectronica.com.uy'><outXML/><ErrorMsg/><Error>false</Error></SubirDocumentoResponse>", "<ConsultarDatosComprobanteV2Response xmlns='cfe.facturacionElectronica.com.uy'><outXML/><ErrorN>2</ErrorN><ErrorMsg>Consulta no disponible</ErrorMsg></ConsultarDatosComprobanteV2Response>" })
				{
					HttpListenerContext pedido = falla.GetContext();
					pedido.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<Envelope xmlns='http://schemas.xmlsoap.org/soap/envelope/'><Body>" + respuesta + "</Body></Envelope>"));
					pedido.Response.Close();
				}
				falla.Close();
			});

			Capture.Output(() => Assert.Equal(0, Program.Main(new[] { "sincronizar", "1" })));

			// With the status query failing, the invoice stays unsynced even though its upload
			// succeeded. The service's error text must appear in debug.log under the job's program
			// name.
			Assert.Equal(0, db.Sincronizada(1));
			Assert.Contains("ProcesoSincronizarComprobantes Consulta no disponible", File.ReadAllText("debug.log"));
		}

		[Fact]
		public void CerrarMarksErAndBeAndReportsTheDayBeforeTheFirstUnsynced()
		{
			DateTime mesPasado = DateTime.Today.AddMonths(-1);
			// The OK invoice is signed on day 5 of last month at 10:30. The ER and BE invoices are
			// signed earlier and must be marked synchronized.
			DateTime firma = new DateTime(mesPasado.Year, mesPasado.Month, 5, 10, 30, 0);
			db.Factura(1, "ER", tmstFirma: "2020-01-01 08:00:00");
			db.Factura(2, "BE", tmstFirma: "2020-01-02 08:00:00");
			db.Factura(3, "OK", tmstFirma: firma.ToString("yyyy-MM-dd HH:mm:ss"));

			string salida = Capture.Output(() => Assert.Equal(0, Program.Main(new[] { "cerrar", "1" })));

			Assert.Equal(1, db.Sincronizada(1));
			Assert.Equal(1, db.Sincronizada(2));
			Assert.Equal(0, db.Sincronizada(3));
			Cierre cierre = Assert.Single(servicio.Cierres);
			// FechaUltimoCierre must be the day before the first unsynced invoice's signing, so a
			// signing on day 5 gives day 4. The recorded FechaHoraUltimoCierre is reused, so its
			// value is not checked.
			Assert.Equal(new Cierre(210000000012, "A1", firma.Date.AddDays(-1), cierre.FechaHoraUltimoCierre), cierre);
			// The job must also print that day as dd/MM/yy followed by a newline.
			Assert.Contains(firma.AddDays(-1).ToString("dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture) + "\n", salida);
			Assert.Contains("Cierre registrado: RUC 210000000012, instalación A1", salida);
		}

		[Fact]
		public void CerrarKeepsNothingWhenTheServiceCannotBeReached()
		{
			db.Factura(1, "ER");
			// Pointing URLWS at port 1 on loopback is expected to have the connection refused, so
			// the first SOAP call fails.
			db.Execute("UPDATE Parametros SET ParametroValor = 'http://127.0.0.1:1/' WHERE ParametroCode = 'URLWS'");

			// The HttpRequestException must escape the procedure, and the ER invoice must still be
			// unsynced afterwards.
			Assert.ThrowsAny<System.Net.Http.HttpRequestException>(() => new procesocerrarinstalacion().execute(1));

			Assert.Equal(0, db.Sincronizada(1));
		}

		[Fact]
		public void OtherArgumentsExitWithOne()
		{
			// A single argument fails the length check, so Main prints the usage line and returns
			// 1 without starting either job.
			Assert.Equal(1, Program.Main(new[] { "cerrar" }));
		}
	}
}
