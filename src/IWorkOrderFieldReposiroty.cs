/*
 * Declares data access for WorkOrderFieldConfig records, built on the shared base repository.
 */
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Adds a synchronous lookup that returns a list of configs, given a table name and an array of
    /// field names.
    /// </summary>
    public interface IWorkOrderFieldReposiroty : IBaseRepository<WorkOrderFieldConfig>
    {
        /// <summary>
        /// get
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Fields"></param>
        /// <returns></returns>
        List<WorkOrderFieldConfig> GetWorkOrderFieldConfig(string TableName,string[] Fields);
    }
}
