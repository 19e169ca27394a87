/*
 * Points the connection environment variable at a temporary SQLite file, so the procedures and
 * these helpers open the same database. Parallel tests are turned off because that variable is
 * shared by the whole process, and parallel tests would overwrite each other's connection. The
 * helpers run SQL with positional parameters named @p0, @p1 and so on.
 */
using System;
using System.IO;
using GeneXus.Data.NTier;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// A fresh database from db/schema.sql, named by the setting that the procedures read.
	public sealed class TestDatabase : IDisposable
	{
		private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

		public TestDatabase()
		{
			// This must run before any procedure opens a connection.
			Environment.SetEnvironmentVariable(DataStoreUtil.ConnectionVariable, "Data Source=" + path);
			Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
			// Company 1 matches the id that the tests pass to the procedures.
			Execute("INSERT INTO Empresa VALUES (1, 210000000012, 'A1')");
		}

		public object Scalar(string sql, params object[] values)
		{
			using SqliteConnection connection = new SqliteConnection("Data Source=" + path);
			connection.Open();
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			for (int i = 0; i < values.Length; i++)
			{
				// A null value is bound as DBNull, so the column gets SQL NULL.
				command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
			}
			return command.ExecuteScalar();
		}

		public void Execute(string sql, params object[] values) => Scalar(sql, values);

		public void Factura(long cabId, string estado = "OK", string idUnico = null, string tmstFirma = "2026-01-02 09:00:00")
		{
			// Every invoice starts unsynchronized, with FEFacturaSincronizada set to 0.
			Execute("INSERT INTO FEFactura (EmpresaId, FEFechaAlta, FECabId, FECabEstadoFactura, FECabTmstFirma, FEFacturaIdUnico, FEFacturaSincronizada) VALUES (1, '2026-11-05 00:00:00', @p0, @p1, @p2, @p3, 0)", cabId, estado, tmstFirma, idUnico);
		}

		public string IdUnico(long cabId) => (string)Scalar("SELECT FEFacturaIdUnico FROM FEFactura WHERE FECabId = @p0", cabId);

		public long Sincronizada(long cabId) => (long)Scalar("SELECT FEFacturaSincronizada FROM FEFactura WHERE FECabId = @p0", cabId);

		public void Dispose()
		{
			// Clears pooled connections first, so no pooled connection still holds the file open
			// when it is deleted.
			SqliteConnection.ClearAllPools();
			File.Delete(path);
		}
	}
}
