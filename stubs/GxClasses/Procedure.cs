// Stand-in for the runtime's procedure base: a batch procedure with no UI, whose messages go to standard output.
using System;
using System.Collections.Generic;
using GeneXus.Application;

namespace GeneXus.Procedure
{
	public abstract class GXProcedure
	{
		protected IGxContext context;
		protected bool IsMain;
		protected msglist GX_msglist = new msglist();

		public abstract void initialize( );

		protected void exitApplication( )
		{
		}
	}

	public class msglist
	{
		private readonly List<String> items = new List<String>();

		public void addItem( String text )
		{
			items.Add(text);
			Console.WriteLine(text);
		}
	}
}
