/*
 * Runs the generated procedures against a fresh SQLite database and checks their outputs and table
 * changes. xUnit creates a new class instance for each test, so each test gets its own
 * TestDatabase, which is disposed afterwards. obtener wraps the ref-parameter call for company 1.
 * Capture collects what a procedure writes to the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Programs;
using GeneXus.Utils;
using Xunit;

namespace Tests
{
	public class ProcedureTests : IDisposable
	{
		private readonly TestDatabase db = new TestDatabase();

		public void Dispose() => db.Dispose();

		/// <summary>
		/// Starts every ref argument empty or zero and returns all four outputs as a tuple, so each
		/// test reads only the values it checks.
		/// </summary>
		private (long ruc, string sobre, IGxCollection ids, bool existe) obtener()
		{
			long ruc = 0;
			string sobre = "";
			IGxCollection ids = new GxSimpleCollection();
			bool existe = false;
			new obtenerfacturasasicnronizar().execute(1, ref ruc, ref sobre, ref ids, ref existe);
			return (ruc, sobre, ids, existe);
		}

		[Fact]
		public void ObtenerSendsTenAndStoresAnIdOnEleven()
		{
			for (long cabId = 1; cabId <= 11; cabId++)
			{
				// Row 3 already has an id, so the test can check that an existing id is kept and
				// sent as it is.
				db.Factura(cabId, idUnico: cabId == 3 ? "PREVIO" : null);
			}

			var (ruc, sobre, ids, existe) = obtener();

			Assert.True(existe);
			Assert.Equal(210000000012, ruc);
			XElement envio = XElement.Parse(sobre);
			Assert.Matches(@"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}$", (string)envio.Element("Caratula").Element("Fecha"));
			Assert.Equal(10, envio.Elements("CFE_Adenda").Count());
			Assert.Equal(10, ids.Count);
			Assert.Equal("PREVIO", db.IdUnico(3));
			// Items are 1-based, so Item(3) is the third invoice, the one with the existing id.
			Assert.Equal("PREVIO", ids.Item(3));
			// All eleven rows except row 3 get a generated id ending in their cab id, including
			// row 11, which is left out of the envelope.
			for (long cabId = 1; cabId <= 11; cabId++)
			{
				if (cabId != 3)
				{
					Assert.Equal("I:A1F:05/11/26C:" + cabId, db.IdUnico(cabId));
				}
			}
			// Comparing in order shows that the collection lists rows 1 to 10 in ascending cab id.
			Assert.Equal(Enumerable.Range(1, 10).Select(i => db.IdUnico(i)), Enumerable.Range(1, 10).Select(i => (string)ids.Item(i)));
		}

		[Fact]
		public void ObtenerLeavesErOutUnlessSincronizarParciales()
		{
			db.Factura(1);
			// The row with status ER is counted only once the SINCRONIZARPARCIALES parameter is
			// set to '1'.
			db.Factura(2, "ER");
			Assert.Equal(1, obtener().ids.Count);

			db.Execute("INSERT INTO Parametros VALUES ('SINCRONIZARPARCIALES', '1')");
			Assert.Equal(2, obtener().ids.Count);
		}

		[Fact]
		public void ObtenerWithNoRowsGivesOnlyTheHeader()
		{
			var (_, sobre, ids, existe) = obtener();

			Assert.False(existe);
			Assert.Equal(0, ids.Count);
			// With no rows, the envelope holds only the Caratula element and existe stays false.
			Assert.Equal(new[] { "Caratula" }, XElement.Parse(sobre).Elements().Select(e => e.Name.LocalName));
		}

		[Fact]
		public void ActualizarMarksHeldInvoicesAndReportsTheOthers()
		{
			db.Factura(1, idUnico: "X1");
			db.Factura(2, idUnico: "X2");
			SdtConsultarDatosCFE datos = new SdtConsultarDatosCFE(new GxContext());
			// X1 is reported as existing and X2 as not, so only row 1 should be marked.
			datos.FromXml("<ConsultarDatosCFE xmlns=\"cfe.facturacionElectronica.com.uy\"><CFE><CFEItem><FEFacturaIdUnico>X1</FEFacturaIdUnico><Existe>1</Existe></CFEItem><CFEItem><FEFacturaIdUnico>X2</FEFacturaIdUnico><Existe>0</Existe></CFEItem></CFE></ConsultarDatosCFE>", "");
			bool pendientes = false;

			string salida = Capture.Output(() => new actualizarfacturassincronizadas().execute(1, ref datos, ref pendientes));

			Assert.Equal(1, db.Sincronizada(1));
			Assert.Equal(0, db.Sincronizada(2));
			Assert.True(pendientes);
			// pendientes turns true because one invoice was not confirmed.
			Assert.Contains("no se pudo sincronizar CFE : X2", salida);
		}

		[Fact]
		public void PrcGetParmGivesTheValueOrEmpty()
		{
			db.Execute("INSERT INTO Parametros VALUES ('URLWS', 'http://127.0.0.1:1/')");
			string valor;

			new prcgetparm().execute("URLWS", out valor);
			Assert.Equal("http://127.0.0.1:1/", valor);

			new prcgetparm().execute("NOEXISTE", out valor);
			Assert.Equal("", valor);
		}

		[Fact]
		public void PrcDebugFileAppendsALineToDebugLog()
		{
			string texto = "linea " + Guid.NewGuid();

			new prcdebugfile().execute("Prueba", texto);

			// The GUID makes the line unique, so an older line in debug.log cannot match. The line
			// must be a timestamp, then the title, then the text.
			Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} Prueba " + texto + "$", File.ReadAllLines("debug.log").Last());
		}
	}

	public static class Capture
	{
		/// <summary>
		/// Points Console.Out at a synchronized StringWriter while the action runs. The finally
		/// block restores the original writer even if the action throws, so later output never goes
		/// into the discarded buffer.
		/// </summary>
		public static string Output(Action action)
		{
			TextWriter original = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut(TextWriter.Synchronized(writer));
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(original);
			}
			return writer.ToString();
		}
	}
}
