/*
 * Formats byte counts with one decimal and a binary unit, e.g. 1536 as "1.5 KB"; signed inputs
 * must be non-negative, and each overload ends in the ulong version.
 */
using System;

namespace RenlaVan.Utilities.Formatters
{

	public static class SizeFormatter
	{
		private static string[] SizeSuffixes { get; } = {"bytes", "KB", "MB", "GB", "TB", "PB", "EB" };
		private const int ZeroBytes = 0;
		private const long One = 1;
		private const int OneK = 1024;
		private const int Ten = 10;

		public static string Format(this int value)
		{
			if(value < 0)
			{
				throw new ArgumentOutOfRangeException("value", value, "Value can't be negative");
			}

			return Format((ulong)value);
		}

		public static string Format(this uint value)
		{
			return Format((ulong)value);
		}

		public static string Format(this long value)
		{
			if (value < 0)
			{
				throw new ArgumentOutOfRangeException("value", value, "Value can't be negative");
			}

			return Format((ulong)value);
		}

		public static string Format(this ulong value)
		{
			if(value == ZeroBytes)
			{
				return "0 bytes";
			}

			// Magnitude is the base-1024 logarithm rounded down; e.g. 1536 gives about 1.06, so 1,
			// which selects KB.
			int mag = (int)Math.Log(value, OneK);
			// Multiplication binds before the shift, so the divisor is 2 to the power 10 times
			// mag: mag 1 gives 1024, and 1536 / 1024 = 1.5.
			decimal as_decimal = (decimal)value / (One << mag * Ten);

			return $"{as_decimal:n1} {SizeSuffixes[mag]}";
		}
	}
}
