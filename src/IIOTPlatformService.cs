using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
     /// <summary>
     /// 物联网平台2.0
     /// </summary>
    public  interface  IIOTPlatformService:IScopedAutoDIable
    {
        /// <summary>
        /// 设备控制列表表
        /// </summary>
        /// <param name="accountTypes"></param>
        /// <param name="controlType">泵连续属性点字典key: continusattr</param>
        /// <param name="queryWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        Task<PagedList<DeviceControlInfo>> DeviceControlList(string accountTypes,string controlType,string queryWhere,int pageIndex,int pageSize, int userID, bool userAccess);

        /// <summary>
        /// 连续型属性列表 类型
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        Task<List<TypeInfo>> GetControlList(string typeName);


        /// <summary>
        /// Returns control permissions. Both the user and role filters are nullable, so either one
        /// can be left out.
        /// </summary>
        Task<List<ControllerRole>> GetControlRole(int? UserID,int? RoleID);

        /// <summary>
        /// Saves a control permission. The option string selects which kind of save to perform.
        /// </summary>
        Task SaveControlRole(string option, ControllerConf conf);


    }
}
