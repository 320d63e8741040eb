/*
 * Returns the simple name of the entry assembly by cutting its full display name at the first
 * comma; for example, "App, Version=..., Culture=..." gives "App".
 */
using System;
using System.Reflection;

namespace CalvoMex.Utils
{
    public static class AssemblyNameParser
    {
        public static string GetAssemblyName()
        {
            string asmName = Assembly.GetEntryAssembly().FullName;

            return asmName.Substring(0, asmName.IndexOf(",", StringComparison.Ordinal));
        }

    }
}
