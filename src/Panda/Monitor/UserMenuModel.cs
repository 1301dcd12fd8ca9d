using System.Collections.Generic;

namespace Panda.Monitor
{
    public class UserMenuModel
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int userId { get; set; }
        /// <summary>
        /// 菜单设置
        /// </summary>
        public List<MenuModel> models { get; set; }
        public UserMenuModel()
        {
            // Starts empty so models is never null on a new instance. A later assignment,
            // including a null from input, replaces it.
            models = new List<MenuModel>();
        }
    }

    public class MenuModel
    {
        /// <summary>
        /// 菜单ID
        /// </summary>
        public string menuId { get; set; }
        /// <summary>
        /// 菜单颜色
        /// </summary>
        public string color { get; set; }
    }
}
