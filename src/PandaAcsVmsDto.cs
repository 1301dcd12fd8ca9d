/*
 * PandaAcsVms holds a device total, an online rate kept as a string, and two lists that start
 * empty. Each list holds CategoryData1 rows that give a name with device and online counts.
 * JobInfoModel keeps a job id, name and enabled flag as strings.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class PandaAcsVms
    {
        public int DeviceTotalCount { get; set; }

        public string OnlineRate { get; set; }

        public List<CategoryData1> ProtocolDetails { get; set; } = new List<CategoryData1>();

        public List<CategoryData1> FactorylDetails { get; set; } = new List<CategoryData1>();
    }

    public class CategoryData1
    {
        public string Name { get; set; }

        public int DeviceCount { get; set; }

        public int OnlieCount { get; set; }
    }
    
    public class JobInfoModel
    {
        public string JobId { get; set; }

        public string Name { get; set; }

        public string Enabled { get; set; }
    }
}
