// Stand-in for WMI (System.Management), which these machines lack: answers the one query that
// GetTotalRAM makes with this machine's MemTotal from /proc/meminfo, in bytes.
namespace System.Management
{
    internal class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObject[] Get()
        {
            // Only this one query is answered and any other throws, unlike System.Management,
            // which runs any WQL query against WMI.
            if (!string.Equals(query, "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException($"Query not supported: {query}");
            }

            string memTotal = File.ReadLines("/proc/meminfo").First(line => line.StartsWith("MemTotal:"));
            ulong kiloBytes = ulong.Parse(memTotal.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
            return new[] { new ManagementObject(new Dictionary<string, object> { ["TotalPhysicalMemory"] = kiloBytes * 1024 }) };
        }

        public void Dispose()
        {
        }
    }

    internal class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }
}
