// Stand-in for the Windows registry, which these machines lack: GetValue reads a hive in the
// Registry Editor's export format from registry.reg beside the program.
namespace Microsoft.Win32
{
    internal static class Registry
    {
        /// <summary>
        /// Null when the key is absent, the default when only the value is absent.
        /// </summary>
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            bool inKey = false;
            bool keyFound = false;
            foreach (string rawLine in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "registry.reg")))
            {
                string line = rawLine.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    inKey = string.Equals(line[1..^1], keyName, StringComparison.OrdinalIgnoreCase);
                    keyFound |= inKey;
                }
                else if (inKey && line.StartsWith('"'))
                {
                    int equals = line.IndexOf("\"=", 1, StringComparison.Ordinal);
                    if (equals > 0 && string.Equals(line[1..equals], valueName, StringComparison.OrdinalIgnoreCase))
                    {
                        string value = line[(equals + 2)..];
                        return value.StartsWith('"') ? value.Trim('"').Replace("\\\"", "\"").Replace("\\\\", "\\") : value;
                    }
                }
            }

            return keyFound ? defaultValue : null;
        }
    }
}
