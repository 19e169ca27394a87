using System;
namespace GeneXus.Programs
{
	/// <summary>
	/// Runs one batch job for a company: sincronizar uploads its unsynced invoices, cerrar closes its
	/// installation.
	/// </summary>
	public static class Program
	{
		public static int Main( String[] args )
		{
			long AV1EmpresaId;
			if ( args.Length == 2 && long.TryParse(args[1], out AV1EmpresaId) )
			{
				if ( args[0] == "sincronizar" )
				{
					new GeneXus.Programs.procesosincronizarcomprobantes().execute(  AV1EmpresaId) ;
					return 0;
				}
				if ( args[0] == "cerrar" )
				{
					new GeneXus.Programs.procesocerrarinstalacion().execute(  AV1EmpresaId) ;
					return 0;
				}
			}
			Console.Error.WriteLine("Usage: CfeProcesos sincronizar <EmpresaId> | cerrar <EmpresaId>");
			return 1;
		}
	}

}
