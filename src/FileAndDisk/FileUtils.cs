/*
 * Makes sure a directory exists, creating it when missing, and reports the outcome as a bool; null
 * or empty paths throw instead.
 */
using System;
using System.IO;

namespace RenlaVan.Utilities.FileAndDisk
{
	public static class FileUtils
	{
		public static bool MakeSureDirectoryExists(string directory)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}

			if (directory == String.Empty)
			{
				throw new ArgumentException("Argument is empty", "directory");
			}

			try
			{
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				return true;
			}
			catch 
			{
				return false;
			}
		}
	}
}
