/*
 * Reports one alarm case for a site code, with an action name and a flag for whether it is
 * cleared.
 */
namespace Panda.Monitor
{
    public class IotAlarmInfo
    {
        public int CaseId { get; set; }

        public string SiteCode { get; set; }

        public string ActionName { get; set; }

        /// <summary>
        /// 是否消除
        /// </summary>
        public bool IsRemove { get; set; }
    }
}
