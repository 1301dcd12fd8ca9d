namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Flat row pairing one user with one role, so a user in several roles needs one row per role.
    /// </summary>
    public class UserRoleGroupDto
    {
        /// <summary>
        /// 角色ID
        /// </summary>
        public int GroupId { get; set; }
        /// <summary>
        /// 角色名称
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 获取数据排序
        /// </summary>
        public int orderField { get; set; }
    }
}
