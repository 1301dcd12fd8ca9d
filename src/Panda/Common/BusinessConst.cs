namespace Panda.Common
{
    public static class BusinessConst
    {
        /// <summary>
        /// Name of the 原始数据维护 service in IBusinessService.GetIotPlatformUrl.
        /// </summary>
        public const string OriginalMaintain = "OriginalMaintain";
    }
}
