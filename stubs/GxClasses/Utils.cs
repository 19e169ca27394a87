// Stand-in for the runtime's utilities: dates, strings, numbers, collections and the base of structured types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GeneXus.Application;

namespace GeneXus.Utils
{
	public class LocalUtil
	{
		/// <summary>
		/// The format argument is ignored here and day, month, two-digit year is always given. The
		/// GeneXus runtime orders the parts according to that argument.
		/// </summary>
		public String DToC( DateTime date, int format, String separator )
		{
			if ( date == DateTime.MinValue )
			{
				return "  " + separator + "  " + separator + "  ";
			}
			return date.ToString("dd'" + separator + "'MM'" + separator + "'yy", CultureInfo.InvariantCulture);
		}

		public DateTime YMDToD( int year, int month, int day )
		{
			return new DateTime(year, month, day);
		}
	}

	public static class DateTimeUtil
	{
		/// <summary>
		/// The dataStore argument is ignored and the local clock is used, truncated to whole
		/// seconds. The GeneXus runtime can take this time from the database server instead.
		/// </summary>
		public static DateTime ServerNow( IGxContext context, String dataStore )
		{
			DateTime now = DateTime.Now;
			return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
		}

		public static DateTime Today( IGxContext context )
		{
			return DateTime.Today;
		}

		public static DateTime DAdd( DateTime date, int days )
		{
			return date.AddDays(days);
		}

		public static DateTime ResetTime( DateTime date )
		{
			return date.Date;
		}

		public static int Year( DateTime date )
		{
			return date.Year;
		}

		public static int Month( DateTime date )
		{
			return date.Month;
		}

		public static int Day( DateTime date )
		{
			return date.Day;
		}
	}

	public static class StringUtil
	{
		public static String Trim( String text )
		{
			return text.Trim();
		}

		public static String RTrim( String text )
		{
			return text.TrimEnd();
		}

		public static String Str( decimal value, int length, int decimals )
		{
			return value.ToString("F" + decimals, CultureInfo.InvariantCulture).PadLeft(length);
		}
	}

	public static class NumberUtil
	{
		public static decimal Val( String text, String decimalSeparator )
		{
			NumberFormatInfo format = new NumberFormatInfo { NumberDecimalSeparator = decimalSeparator };
			decimal value;
			return decimal.TryParse(text.Trim(), NumberStyles.Float, format, out value) ? value : 0;
		}
	}

	public static class GXUtil
	{
		public static void SaveToEventLog( String source, Exception e )
		{
			Console.Error.WriteLine(source + ": " + e);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ObjectCollectionAttribute : Attribute
	{
		public Type ItemType { get; set; }
	}

	public interface IGxCollection
	{
		int Count { get; }
		void Add( Object item, int index );
		Object Item( int index );
		String ToXml( bool includeHeader, bool includeState, String name, String sNameSpace );
	}

	public class GxSimpleCollection : IGxCollection
	{
		private readonly List<Object> items = new List<Object>();

		public int Count => items.Count;

		public void Add( Object item, int index )
		{
			items.Insert(index == 0 ? items.Count : index - 1, item);
		}

		public Object Item( int index )
		{
			return items[index - 1];
		}

		public String ToXml( bool includeHeader, bool includeState, String name, String sNameSpace )
		{
			XNamespace ns = sNameSpace;
			return new XElement(ns + name, items.Select(item => new XElement(ns + "item", item))).ToString(SaveOptions.DisableFormatting);
		}
	}

	public abstract class GxUserType
	{
		protected IGxContext context;

		protected GxUserType( IGxContext context )
		{
			this.context = context;
		}

		protected abstract void writeXml( XElement element );

		protected abstract void readXml( XElement element );

		public String ToXml( bool includeHeader, bool includeState, String name, String sNameSpace )
		{
			XElement element = new XElement(XNamespace.Get(sNameSpace) + name);
			writeXml(element);
			return element.ToString(SaveOptions.DisableFormatting);
		}

		public bool FromXml( String sXML, String sNameSpace )
		{
			try
			{
				readXml(XElement.Parse(sXML));
				return true;
			}
			catch ( XmlException )
			{
				return false;
			}
		}
	}
}
