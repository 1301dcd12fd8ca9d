using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Device with its real-time indicators. The constructor sets StaID to 0, every string to ""
    /// and DataList to an empty list, so callers never get null from these members.
    /// </summary>
    public class EDevice
    {
        public EDevice()
        {
            this.StaID = 0;
            this.Code = "";
            this.Name = "";
            this.SName = "";
            this.PCode = "";
            this.PName = "";
            this.DataList = new List<NData>();
            this.PT = "";
        }


        /// <summary>
        /// 设备ID
        /// </summary>
        public int StaID { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 简称
        /// </summary>
        public string SName { get; set; }
        /// <summary>
        /// 父级编码
        /// </summary>
        public string PCode { get; set; }
        /// <summary>
        /// 父级名称
        /// </summary>
        public string PName { get; set; }

        /// <summary>
        /// 指标
        /// </summary>
        public List<NData> DataList { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string PT { get; set; }
    }
}
