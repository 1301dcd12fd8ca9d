using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Repository over AccountModelConfig. DTTableFieldConfigQuery returns an untyped DataTable, so
    /// its column names are the contract with callers. Its include and exclude field lists are
    /// passed as plain strings rather than collections.
    /// </summary>
    public interface ICaseManageRepository : IBaseRepository<AccountModelConfig>
    {
        /// <summary>
        /// 获取所有的表库
        /// </summary>
        /// <returns></returns>
        Task<List<Tables>> QueryTables();
        /// <summary>
        /// 添加库表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="alias"></param>
        /// <returns></returns>
        Task<Tables> AddTable(string tableName, string alias);
        /// <summary>
        /// 获取字段
        /// </summary>
        /// <param name="fieldId"></param>
        /// <returns></returns>
        Task<Field> GetField(int fieldId);

        /// <summary>
        /// 字典获取
        /// </summary>
        /// <returns></returns>
        Task<List<DataDict>> GetSysDictionary(string nodeName = "");

        /// <summary>
        /// 获取工单表配置表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        Task<DataTable> DTTableFieldConfigQuery(string tableName, string includeFields = "", string excludeFields = "");

    }
}
