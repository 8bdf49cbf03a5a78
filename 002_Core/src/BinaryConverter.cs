/*
 * Converts enums, bytes, ints, uints and dates to and from base-2 digit strings, left-padding each
 * string with zeros to a requested width. A date becomes a whole-day count from a caller-given
 * base date, limited to what the given bit count can hold.
 */
using System;

internal static class BinaryConverter
{
    public static string EnumToBinary(Enum value, int length)
    {
        string binary = Convert.ToString(Convert.ToInt32(value), 2);
        // Padding never truncates, so a value needing more digits than length comes back longer.
        binary = binary.PadLeft(length, '0');
        return binary;
    }
    public static Enum BinaryToEnum(Type enumType, string binary)
    {
        // The value is parsed as a byte, so a binary string above 11111111 throws an overflow
        // exception.
        byte value = Convert.ToByte(binary, 2);
        return Enum.ToObject(enumType, value) as Enum;
    }
    public static string ByteToBinary(byte value, int length)
    {
        string binary = Convert.ToString(value, 2);
        binary = binary.PadLeft(length, '0');
        return binary;
    }
    public static byte BinaryToByte(string binary)
    {
        return Convert.ToByte(binary, 2);
    }
    public static string IntToBinary(int value, int length)
    {
        string binary = Convert.ToString(value, 2);
        binary = binary.PadLeft(length, '0');
        return binary;
    }
    public static string UIntToBinary(uint value, int length)
    {
        string binary = Convert.ToString(value, 2);
        binary = binary.PadLeft(length, '0');
        return binary;
    }
    public static int BinaryToInt(string binary)
    {
        return Convert.ToInt32(binary, 2);
    }
    public static uint BinaryToUInt(string binary)
    {
        return Convert.ToUInt32(binary, 2);
    }
    public static string DaysToBinary(DateTime date, int length, int bits, DateTime baseDate)
    {
        TimeSpan span = date.Subtract(baseDate);
        // The cast drops any partial day, rounding toward zero.
        int days = (int) span.TotalDays;
        if (days < 0)
        {
            days = 0;
        }
        else
        {
            // Caps the count at the largest value that bits can hold; for example, bits 3 allows
            // at most 7 days.
            if (days > (int) Math.Pow(2, bits) - 1)
            {
                days = (int) Math.Pow(2, bits) - 1;
            }
        }
        string binary = Convert.ToString(days, 2);
        binary = binary.PadLeft(length, '0');
        return binary;
    }
    public static DateTime BinaryToDate(string binary, DateTime baseDate)
    {
        // This recovers only whole days from the base date, so clamped counts and times of day are
        // not restored.
        int days = Convert.ToInt32(binary, 2);
        return baseDate.AddDays((double) days);
    }
}
