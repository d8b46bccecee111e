/*
 * Turns a sheet cell of the form amount,type into a SerializedCurrency, with the amount read as a
 * BigInteger and the type name matched without regard to case.
 */
using System;
using System.Numerics;
using GalaxyMerge.Model;

namespace GalaxyMerge.Utils
{
    /// <summary>
    /// Reads a SerializedCurrency from a cell "amount,type", e.g. "100,Gems".
    /// </summary>
    public class CurrencyParser : SwiftGoogleSheetParser.ICustomStringParser
    {
        public bool TryParse(string field, out object result)
        {
            result = null;
            // A null field becomes empty, so it splits into one part and fails; parts after the
            // second are ignored, so "5,Gems,x" still parses.
            string[] split = (field ?? string.Empty).Split(',');
            if (split.Length < 2
                || !BigInteger.TryParse(split[0].Trim(), out BigInteger amount)
                || !Enum.TryParse(split[1].Trim(), true, out CurrencyType type))
            {
                return false;
            }

            result = new SerializedCurrency(amount, type);
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(SerializedCurrency);
        }
    }
}
