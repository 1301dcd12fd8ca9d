using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Entity
{
    /// <summary>
    /// Load of this machine, read from /proc: the rates (CPU, disk) are over the time since
    /// the object was made, memory is as read.
    /// </summary>
    public class SystemInfo
    {
        private readonly long[] _cpuStart = ReadCpu();
        private readonly long[] _diskStart = ReadDiskSectors();
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        /// <summary>
        /// CPU load in percent.
        /// </summary>
        public float CpuLoad
        {
            get
            {
                var now = ReadCpu();
                var total = now[0] - _cpuStart[0];
                return total <= 0 ? 0 : 100f * (total - (now[1] - _cpuStart[1])) / total;
            }
        }

        /// <summary>
        /// Physical memory in bytes.
        /// </summary>
        public long PhysicalMemory => ReadMemory("MemTotal:");

        /// <summary>
        /// Available memory in bytes.
        /// </summary>
        public long MemoryAvailable => ReadMemory("MemAvailable:");

        /// <summary>
        /// Disk reads in bytes per second.
        /// </summary>
        public float PcRead => (ReadDiskSectors()[0] - _diskStart[0]) * 512f / (float)_watch.Elapsed.TotalSeconds;

        /// <summary>
        /// Disk writes in bytes per second.
        /// </summary>
        public float PcWrite => (ReadDiskSectors()[1] - _diskStart[1]) * 512f / (float)_watch.Elapsed.TotalSeconds;

        /// <summary>
        /// All CPU time and idle time (idle + iowait) in ticks, from the "cpu" line of /proc/stat.
        /// </summary>
        private static long[] ReadCpu()
        {
            var ticks = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
            return new[] { ticks.Take(8).Sum(), ticks[3] + ticks[4] };
        }

        /// <summary>
        /// Sectors (512 bytes) read and written by the disks, from /proc/diskstats; partitions
        /// and loop devices are left out, as their disks count them already.
        /// </summary>
        private static long[] ReadDiskSectors()
        {
            var disks = File.ReadLines("/proc/diskstats")
                .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(f => Directory.Exists("/sys/block/" + f[2]) && !f[2].StartsWith("loop"))
                .ToList();
            return new[] { disks.Sum(f => long.Parse(f[5])), disks.Sum(f => long.Parse(f[9])) };
        }

        private static long ReadMemory(string key)
        {
            var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith(key));
            return long.Parse(line.Substring(key.Length).Trim().Split(' ')[0]) * 1024;
        }
    }
}
