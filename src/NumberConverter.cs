using System;
using System.Globalization;

/// <summary>
/// Converts the numbers that MiniJSON gives (whole numbers as long, others as double) to the numeric type a setting asks
/// for. A value that does not fit the type, or a fraction asked for as a whole number, gives null.
/// </summary>
public static class NumberConverter
{
	private static readonly Type[] numericTypes = {
		typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
		typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
	};

	private static readonly Type[] fractionalTypes = { typeof(float), typeof(double), typeof(decimal) };

	public static bool IsNumeric(Type t)
	{
		return Array.IndexOf(numericTypes, t) >= 0;
	}

	public static object Convert(object value, Type t)
	{
		if (value == null || !IsNumeric(t) || !IsNumeric(value.GetType())) {
			return null;
		}
		// A whole-number type can't hold a fraction without losing it.
		if (Array.IndexOf(fractionalTypes, t) < 0) {
			double asDouble = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			if (Math.Floor(asDouble) != asDouble) {
				return null;
			}
		}
		try {
			return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		} catch (OverflowException) {
			return null;
		}
	}
}
