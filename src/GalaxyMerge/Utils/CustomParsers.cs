/*
 * Converts sheet cell strings into game types for the sheet parser. Each parser reports through
 * IsOfType the one exact type it handles, and TryParse converts a cell, returning false when the
 * input is rejected. Parsers lists the instances handed to the sheet parser. The comma-separated
 * parsers read numbers with the invariant culture, so "1.5" means the same on any device locale.
 */
using System;
using System.Globalization;
using System.Numerics;
using Newtonsoft.Json;
using UnityEngine;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Model;

namespace GalaxyMerge.Utils
{
    public static class CustomParsers
    {
        public static readonly SwiftGoogleSheetParser.ICustomStringParser[] Parsers = new SwiftGoogleSheetParser.ICustomStringParser[]
        {
            new BigIntegerParser(), 
            new SerializedBigIntegerParser(),
            new CurrencyParser(),
            new EnumParser<UpgradeType>(),
            new FloatArrayParser(),
            new FloatRangeParser(),
            new SerializedBigIntegerArrayParser(),
            new Vector2Parser(),
            new EnumParser<RewardType>(),
            new EnumParser<BoosterType>(),
        };
    }

    public class BigIntegerParser : SwiftGoogleSheetParser.ICustomStringParser
    {
        public bool TryParse(string field, out object result)
        {
            // Uses the default integer style, so a sign and surrounding whitespace are accepted,
            // but a decimal point or an exponent makes the parse fail.
            if (BigInteger.TryParse(field, out BigInteger number))
            {
                result = number;
                return true;
            }

            result = null;
            return false;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(BigInteger);
        }
    }

    public class JsonParser<T> : SwiftGoogleSheetParser.ICustomStringParser
    {
        /// <summary>
        /// The result is always reported as success; malformed JSON shows up as an exception from
        /// JsonConvert, not as a false return.
        /// </summary>
        public bool TryParse(string field, out object result)
        {
            result = JsonConvert.DeserializeObject<T>(field);
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(T);
        }
    }

    public class FloatRangeParser : SwiftGoogleSheetParser.ICustomStringParser
    {
        public bool TryParse(string field, out object result)
        {
            var split = field.Split(new[] { ',' });
            // At least two parts are needed, and any parts after the second are ignored. For
            // example, "1.5,3" gives Min 1.5 and Max 3, and Min is not checked against Max.
            if (split.Length < 2)
            {
                result = null;
                return false;
            }

            var min = 0f;
            var max = 0f;
            // The out value is set here so that it is assigned on the failure returns below.
            result = new FloatRange();

            if (!float.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out min))
            {
                return false;
            }
            if (!float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max))
            {
                return false;
            }
            
            result = new FloatRange()
            {
                Min = min,
                Max = max
            };
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(FloatRange);
        }
    }

    public class FloatArrayParser : SwiftGoogleSheetParser.ICustomStringParser
    {
        public bool TryParse(string field, out object result)
        {
            // An empty or null cell counts as success and yields an empty array.
            if (string.IsNullOrEmpty(field))
            {
                result = new float[]{  };
                return true;
            }
            var split = field.Split(new[] { ',' });
            var floats = new float[split.Length];
            for (var i = 0; i < split.Length; i++)
            {
                var f = 0f;
                // An entry that cannot be parsed stays 0 instead of failing the cell: "1,x,3"
                // gives [1, 0, 3].
                if (!float.TryParse(split[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f)) continue;
                floats[i] = f;
            }

            result = floats;
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(float[]);
        }
    }

    public class Vector2Parser : SwiftGoogleSheetParser.ICustomStringParser
    {
        public bool TryParse(string field, out object result)
        {
            // Unlike the array parsers, an empty cell is rejected here.
            if (string.IsNullOrEmpty(field))
            {
                result = null;
                return false;
            }

            var split = field.Split(new[] { ',' });
            if (split.Length < 2)
            {
                result = null;
                return false;
            }

            var vectorResult = new UnityEngine.Vector2();
            // A component that cannot be parsed stays 0 while the parse still succeeds: "2,abc"
            // gives (2, 0).
            if(float.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
            {
                vectorResult.x = x;
            }

            if(float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                vectorResult.y = y;
            }

            result = vectorResult;
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(UnityEngine.Vector2);
        }
    }

    public class SerializedBigIntegerArrayParser : SwiftGoogleSheetParser.ICustomStringParser
    {
        public bool TryParse(string field, out object result)
        {
            if (string.IsNullOrEmpty(field))
            {
                result = new SerializedBigInteger[]{  };
                return true;
            }
            var split = field.Split(new[] { ',' });
            var values = new SerializedBigInteger[split.Length];
            for (var i = 0; i < split.Length; i++)
            {
                var b = new BigInteger();
                // An entry that cannot be parsed becomes zero: "5,,7" gives [5, 0, 7].
                if (!BigInteger.TryParse(split[i], out b))
                {
                    values[i] = new SerializedBigInteger(BigInteger.Zero);
                }
                else
                {
                    values[i] = new SerializedBigInteger(b);
                }
            }

            result = values;
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(SerializedBigInteger[]);
        }
    }

    public class SerializedBigIntegerParser : SwiftGoogleSheetParser.ICustomStringParser
    {
        public bool TryParse(string field, out object result)
        {
            // The string is passed to the SerializedBigInteger constructor unchecked, and success
            // is always reported.
            result = new SerializedBigInteger(field);
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(SerializedBigInteger);
        }
    }
}
