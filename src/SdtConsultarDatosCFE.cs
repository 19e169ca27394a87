/*
 * Converts the service's list of invoice IDs and their Existe flags between XML and a
 * GxSimpleCollection. GxUserType.ToXml calls writeXml and FromXml calls readXml, both working
 * through gxTpr_Cfe. Each CFEItem in the XML becomes one SdtConsultarDatosCFE_CFEItem, kept in
 * document order.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Utils;
namespace GeneXus.Programs
{
	/// <summary>
	/// The service's answer on which invoice IDs it holds: a CFE list of CFEItem, each an ID and its
	/// Existe flag.
	/// </summary>
	public class SdtConsultarDatosCFE : GxUserType
	{
		public SdtConsultarDatosCFE( IGxContext context ) : base(context)
		{
			gxTpr_Cfe = new GxSimpleCollection();
		}

		public IGxCollection gxTpr_Cfe { get; set; }

		protected override void writeXml( XElement element )
		{
			XElement cfe = new XElement(element.Name.Namespace + "CFE");
			// Collection positions run from 1 to Count, so the loop starts at 1, not 0.
			for ( int i = 1 ; i <= gxTpr_Cfe.Count ; i++ )
			{
				SdtConsultarDatosCFE_CFEItem item = (SdtConsultarDatosCFE_CFEItem)gxTpr_Cfe.Item(i);
				cfe.Add(new XElement(element.Name.Namespace + "CFEItem", new XElement(element.Name.Namespace + "FEFacturaIdUnico", item.gxTpr_Fefacturaidunico), new XElement(element.Name.Namespace + "Existe", item.gxTpr_Existe)));
			}
			element.Add(cfe);
		}

		protected override void readXml( XElement element )
		{
			// A fresh collection is made before reading, so reading twice into one object does not
			// append the second list to the first.
			gxTpr_Cfe = new GxSimpleCollection();
			// Elements are matched by local name only, so items are read whether or not the answer
			// puts them in a namespace. Anything outside CFE/CFEItem is skipped.
			foreach ( XElement cfeItem in element.Elements().Where(e => e.Name.LocalName == "CFE").Elements().Where(e => e.Name.LocalName == "CFEItem") )
			{
				SdtConsultarDatosCFE_CFEItem item = new SdtConsultarDatosCFE_CFEItem(context);
				// A missing FEFacturaIdUnico becomes the empty string. A missing Existe is parsed
				// from the empty string, so the item is still added either way.
				item.gxTpr_Fefacturaidunico = (String)cfeItem.Elements().FirstOrDefault(e => e.Name.LocalName == "FEFacturaIdUnico") ?? "";
				item.gxTpr_Existe = (short)NumberUtil.Val((String)cfeItem.Elements().FirstOrDefault(e => e.Name.LocalName == "Existe") ?? "", ".");
				gxTpr_Cfe.Add(item, 0);
			}
		}
	}

	public class SdtConsultarDatosCFE_CFEItem
	{
		public SdtConsultarDatosCFE_CFEItem( IGxContext context )
		{
			gxTpr_Fefacturaidunico = "";
		}

		public String gxTpr_Fefacturaidunico { get; set; }

		public short gxTpr_Existe { get; set; }
	}

}
