using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 供地址库权限判断对象使用
    /// </summary>
    public class AuthorityModel
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserNo { get;set; }

        /// <summary>
        /// 用户组名
        /// </summary>
        public string GroupName { get;set; }
    }
}
