using System;

namespace GalaxyMerge.Utils
{
    /// <summary>
    /// Reads an enum member from its name in a sheet cell (case ignored; a number also works).
    /// </summary>
    public class EnumParser<T> : SwiftGoogleSheetParser.ICustomStringParser where T : struct, Enum
    {
        public bool TryParse(string field, out object result)
        {
            result = null;
            if (!Enum.TryParse(field?.Trim(), true, out T value)) return false;
            result = value;
            return true;
        }

        public bool IsOfType(Type type)
        {
            return type == typeof(T);
        }
    }
}
