/*
 * Maps one row of a user menu table for SqlSugar, tying a menu id to a user id with a background
 * colour and an ordering number; the attributes give the table and column names.
 */
using SqlSugar;
using System;

namespace Panda.Monitor
{
    /// <summary>
    /// 用户菜单
    /// </summary>
    [SugarTable("配置_用户菜单表")]
    public class UserMenuEntity
    {
        /// <summary>
        /// ID is the identity key, assigned by the database on insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 菜单Id
        /// </summary>
        [SugarColumn(ColumnName = "菜单Id")]
        public string MenuId { get; set; }
        /// <summary>
        /// 用户Id
        /// </summary>
        [SugarColumn(ColumnName = "用户Id")]
        public int UserId { get; set; }
        /// <summary>
        /// 背景色
        /// </summary>
        [SugarColumn(ColumnName = "背景色")]
        public string BackGroundColor { get; set; }
        /// <summary>
        /// 序号
        /// </summary>
        [SugarColumn(ColumnName = "序号")]
        public int Index { get; set; }
    }
}
