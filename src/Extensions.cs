/*
 * Extension helpers for suffix formatting of big numbers with memo caches, float remapping, random
 * shuffling and picking, colour alpha edits, fixed-point BigInteger scaling by floats, and 2D
 * angles. The three formatters use the same digit logic. ToPrettyString and
 * ToPrettyFracturedString read and fill one shared cache, and ToFracturedPrettyString keeps its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
	/// <summary>
	/// Maps a value to its formatted string for calls without addPlus. Entries are only added and
	/// never evicted, so the cache grows with every distinct value formatted.
	/// </summary>
	private static readonly Dictionary<BigInteger, string> CachedBigIntegers = new Dictionary<BigInteger, string>(100);
	private static readonly Dictionary<BigInteger, string> CachedFracturedBigIntegers = new Dictionary<BigInteger, string>(100);
	
	/// <summary>
	/// Picks the suffix for a count of three-digit groups: 2 is K, 3 is M, 4 is B and 5 is T. Past
	/// 5 come doubled lowercase letters, from "aa" at 6 ('a' + 5 - 5) to "zz" at 31, and then
	/// tripled uppercase letters from "AAA" at 32.
	/// </summary>
	private static string GetStringModifier(int numberOfThousands)
    {
        string sModifer = "";
        switch (numberOfThousands)
        {
            case 1: sModifer = ""; break;
            case 2: sModifer = "K"; break;
            case 3: sModifer = "M"; break;
            case 4: sModifer = "B"; break;
            case 5: sModifer = "T"; break;
            default:
                char charToAdd = Convert.ToChar(((int)'a') + (numberOfThousands - 1) - (1 + 4));
                if (charToAdd > 'z')
                {
                    charToAdd = Convert.ToChar(((int)'A') + (numberOfThousands - 1) - (1 + 30));
                    sModifer = DuplicateSymbol(charToAdd, 3);
                }
                else
                {
                    sModifer = DuplicateSymbol(charToAdd, 2);
                }
                break;
        }
        return sModifer;
    }
	
	/// <summary>
	/// Maps value linearly from the range from1..to1 onto from2..to2; for example, 5 in 0..10 onto
	/// 100..200 gives 150. Values outside the source range land outside the target range.
	/// </summary>
	public static float Remap (this float value, float from1, float to1, float from2, float to2) {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
	
	public static float Remap (this int value, float from1, float to1, float from2, float to2) {
        return Remap((float)value, from1, to1, from2, to2);
    }
	
	private static string DuplicateSymbol(char symbol, int numberOfTimes)
    {
        var duplicatedString = string.Empty;
        for (int i = 0; i < numberOfTimes; i++)
        {
            duplicatedString = $"{duplicatedString}{symbol}";
        }
        return duplicatedString;
    }
	
	public static string ToPrettyFracturedString(this BigInteger value, bool addPlus = false)
    {
        // Results with a plus sign are never read from or stored in the cache.
        if (!addPlus && CachedBigIntegers.ContainsKey(value))
            return CachedBigIntegers[value];

        var valueString = value.ToString();
        var digits = valueString.Length;
        if (digits < 4)
        {
            if (!addPlus)
                CachedBigIntegers.Add(value, valueString);
            if (addPlus)
                return "+" + valueString;
            return valueString;
        }

        // The leading group holds 1 to 3 digits. With 7 digits, leadLength is 1 and groupCount is 3,
        // so 1234567 becomes "1" plus the next digit "2", giving "1,2M".
        var leadLength = digits % 3;
        if (leadLength == 0) leadLength = 3;
        var groupCount = Mathf.CeilToInt(digits / 3f);
        var leadDigits = valueString.Substring(0, leadLength);
        var nextDigit = valueString.Substring(leadLength, 1);
        var nextDigitValue = int.Parse(nextDigit);
        string retString;
        if (addPlus)
            retString = nextDigitValue == 0 ? "+" + leadDigits + GetStringModifier(groupCount) : "+" + leadDigits + "," + nextDigit + GetStringModifier(groupCount);
        else
            retString = nextDigitValue == 0 ? leadDigits + GetStringModifier(groupCount) : leadDigits + "," + nextDigit + GetStringModifier(groupCount);

        if (!addPlus)
            CachedBigIntegers.Add(value, retString);
        return retString;
    }

    public static string ToPrettyString(this BigInteger value, bool addPlus = false)
	{
		if (!addPlus && CachedBigIntegers.ContainsKey(value))
			return CachedBigIntegers[value];
		
		var valueString = value.ToString();
        var digits = valueString.Length;
        if (digits < 4)
        {
            if (!addPlus)
				CachedBigIntegers.Add(value, valueString);
			if (addPlus) 
				return "+" + valueString;
			return valueString;
        }

        var leadLength = digits % 3;
        if (leadLength == 0) leadLength = 3;
        var groupCount = Mathf.CeilToInt(digits / 3f);
        var leadDigits = valueString.Substring(0, leadLength);
        var nextDigit = valueString.Substring(leadLength, 1);
        var nextDigitValue = int.Parse(nextDigit);
        string retString;
        // One digit after the comma is kept, truncated, not rounded. A zero digit is dropped, so
        // 1000 and 1099 both give "1K".
        if (addPlus)
            retString = nextDigitValue == 0 ? "+" + leadDigits + GetStringModifier(groupCount) : "+" + leadDigits + "," + nextDigit + GetStringModifier(groupCount);
        else
            retString = nextDigitValue == 0 ? leadDigits + GetStringModifier(groupCount) : leadDigits + "," + nextDigit + GetStringModifier(groupCount);

		if(!addPlus)
			CachedBigIntegers.Add(value, retString);
        return retString;
    }

    public static string ToFracturedPrettyString(this BigInteger value)
    {
        if (CachedFracturedBigIntegers.ContainsKey(value))
            return CachedFracturedBigIntegers[value];

        var valueString = value.ToString();
        var digits = valueString.Length;
        if (digits < 4)
        {
            CachedFracturedBigIntegers.Add(value, valueString);
            return valueString;
        }

        var leadLength = digits % 3;
        if (leadLength == 0) leadLength = 3;
        var groupCount = Mathf.CeilToInt(digits / 3f);
        var leadDigits = valueString.Substring(0, leadLength);
        var nextDigit = valueString.Substring(leadLength, 1);
        var nextDigitValue = int.Parse(nextDigit);
        // Unlike the other formatters, this one keeps a zero digit, so 1000 gives "1,0K".
        string retString = nextDigitValue == 0 ? leadDigits + ",0" + GetStringModifier(groupCount) : leadDigits + "," + nextDigit + GetStringModifier(groupCount);

        CachedFracturedBigIntegers.Add(value, retString);
        return retString;
    }

    /// <summary>
    /// Fisher-Yates: each place from the end swaps with a random place at or before it; the
    /// integer Range excludes its upper bound.
    /// </summary>
    public static void Shuffle<T>(this T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            (array[i], array[j]) = (array[j], array[i]);
        }
    }

    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    public static Color SetAlpha(this Color c, float a)
    {
        c.a = a;
        return c;
    }

    public static Color AddAlpha(this Color c, float delta)
    {
        c.a += delta;
        return c;
    }

    /// <summary>
    /// Returns default(T) for an empty list, which is null for reference types. Otherwise it
    /// returns the element at a random index from 0 to Count-1.
    /// </summary>
    public static T Random<T>(this IList<T> list)
    {
        if (list.Count == 0)
        {
            return default(T);
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Fixed-point multiply: the float is scaled by precision and truncated to int. For example,
    /// 200 times 1.5 gives 200 * 1500 / 1000 = 300. A factor below 1/precision truncates to 0 and
    /// gives 0.
    /// </summary>
    public static BigInteger MultiplyByFloat(this BigInteger bigInt, float value, int precision = 1000)
    {
        if (value == 0)
        {
            return 0;
        }
        var val = (int)(value * precision);
        bigInt *= val;
        bigInt /= precision;
        return bigInt;
    }

    /// <summary>
    /// Divides with the same scaling, so 10 / 0.5 gives 10000 / 500 = 20. A scaled divisor of zero
    /// is replaced by 1, so the call cannot throw and returns bigInt * precision.
    /// </summary>
    public static BigInteger DivideByFloat(this BigInteger bigInt, float value, int precision = 1000)
    {
        var b1 = bigInt * precision;
        var b2 = new BigInteger(value * precision);
        if (b2 == 0)
        {
            b2 = 1;
        }
        return b1 / b2;
    }

    public static float ToAngle2D(this Vector2 v)
    {
        // Subtracting 90 gives straight up (0, 1) an angle of 0 and right (1, 0) an angle of -90.
        return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg - 90;
    }

    public static float ToAngle2D(this Vector3 v)
    {
        return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg - 90;
    }

    /// <summary>
    /// Keeps precision decimal places: 1 / 3 gives 1000 / 3 = 333, then 0.333.
    /// </summary>
    public static float DivideFloat(this BigInteger a, BigInteger b, int precision = 1000)
    {
        return (float)BigInteger.Divide(a * precision, b) / precision;
    }

    /// <summary>
    /// Color is a value type, so the changed copy has to be assigned back to the image.
    /// </summary>
    public static void SetAlpha(this Image img, float alpha)
    {
        img.color = SetAlpha(img.color, alpha);
    }
}
