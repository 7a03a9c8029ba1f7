using System;

namespace WebGateTool
{
    public static class EnumUtils
    {
        /// <summary>
        /// Ignores case, so "ssl3" gives Ssl3. True only for a name or value that the enum defines.
        /// </summary>
        public static bool TryParseEnum<T>(string value, out T result) where T : struct
        {
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result);
        }
    }
}
