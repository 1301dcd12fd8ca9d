/*
 * Result shapes for a user list grouped by organisation, plus a paged wrapper that adds a total
 * count.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class GetUserListForBatchOperResult
    {
        public GetUserListForBatchOperResult()
        {
            // userList starts empty, so an organisation with no users carries an empty list rather
            // than null.
            userList = new List<UserItem>();
        }

        /// <summary>
        /// 机构编码
        /// </summary>
        public string LevelCode { get; set; }
        /// <summary>
        ///  机构名称
        /// </summary>
        public string OUName { get; set; }
        /// <summary>
        /// 机构ID
        /// </summary>
        public int OUID { get; set; }
        /// <summary>
        /// 用户列表
        /// </summary>
        public List<UserItem> userList { get; set; }
    }

    public class GetUserListForBatchOperByPageResult
    {
        public GetUserListForBatchOperByPageResult()
        {
            getUserListForBatchOperResult = new List<GetUserListForBatchOperResult>();
            // TotalRcdNum is set apart from the list; nothing here keeps it equal to the number of
            // groups or users held.
            TotalRcdNum = 0;
        }

        public List<GetUserListForBatchOperResult> getUserListForBatchOperResult { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public int TotalRcdNum { get; set; }

    }
}
