// Stand-in for the Windows host's performance counter "System" / "System Up Time", which Mono
// lacks (it reads 0 there): NextValue gives the seconds since boot, read from /proc/uptime.
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace TUT
{
    public class PerformanceCounter : Component
    {
        public PerformanceCounter(string categoryName, string counterName)
        {
        }

        public float NextValue()
        {
            return float.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
        }
    }
}
