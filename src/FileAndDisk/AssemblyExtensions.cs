using System.Reflection;

namespace RenlaVan.Utilities.FileAndDisk
{
	public static class AssemblyExtensions
	{
		public static string ToVersionString(this Assembly assembly)
		{
			return assembly.GetName().Version.ToString();
		}
	}
}
