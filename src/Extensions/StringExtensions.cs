/*
 * String helpers for emptiness, invariant-culture formatting, and ordinal case-insensitive
 * comparison and search.
 */
using System;
using System.Globalization;

namespace RenlaVan.Utilities.Extensions
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string input)
		{
			return string.IsNullOrEmpty (input);
		}

		public static string FormatInvariant(this string value, params object[] arguments)
		{
			return string.Format(CultureInfo.InvariantCulture, value, arguments);
		}

		public static bool CompareIgnoreCase(this string item, string other)
		{
			// Ordinal comparison applies no culture rules; two nulls compare equal, while null and
			// a non-null string do not.
			return (string.Compare(item, other, StringComparison.OrdinalIgnoreCase) == 0);
		}

		public static bool ContainsIgnoreCase(this string item, string contains)
		{
			// A null or empty item contains nothing, not even an empty search string.
			if (string.IsNullOrEmpty (item))
			{
				return false;
			}

			if (item.IndexOf(contains, StringComparison.OrdinalIgnoreCase) < 0)
			{
				return false;
			}

			return true;
		}
	}
}
