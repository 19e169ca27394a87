// Stand-in for the runtime's class loader: runs a method of a class found by name.
using System;
using System.IO;
using System.Reflection;

namespace GeneXus.Metadata
{
	public static class ClassLoader
	{
		public static Object Execute( String assemblyName, String className, Object[] constructorArgs, String methodName, Object[] args )
		{
			Type type = null;
			try
			{
				type = Assembly.Load(assemblyName).GetType(className);
			}
			catch ( FileNotFoundException )
			{
			}
			foreach ( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				type = type ?? assembly.GetType(className);
			}
			if ( type == null )
			{
				throw new TypeLoadException("Class not found: " + className);
			}
			return type.GetMethod(methodName).Invoke(Activator.CreateInstance(type, constructorArgs), args);
		}
	}
}
