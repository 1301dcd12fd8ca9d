/*
 * Data holders for ledger configuration, page display rows and flow-node metadata, with no
 * behaviour beyond construction. Each constructor sets its strings to empty and its lists to new
 * empty lists, so a new instance can be read or appended to without null checks. FlowNodeMeta
 * nests SchemaGroup, TableValue and AssistModule lists, and AccountPageModel nests TableColumn
 * rows; nothing here links these objects by key or checks their contents.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 台账配置数据库实体
    /// </summary>
    public class AccountConfig
    {
        /// <summary>
        /// Assigning "" lets code call string methods on any property of a new instance without a
        /// null check; ID and Order get 0, which is also the int default.
        /// </summary>
        public AccountConfig()
        {
            ID = 0;
            BizName = "";
            AccountName = "";
            TableName = "";
            FieldGroup = "";
            AddFieldGroup = "";
            EditFieldGroup = "";
            WebShowFieldGroup = "";
            SearchFieldAliasGroup = "";
            SearchFieldGroup = "";
            MobileShowFieldGroup = "";
            InterfaceName = "";
            Order = 0;
        }

        /// <summary>
        /// 主键，自增
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 业务名称/菜单名
        /// </summary>
        public string BizName { get; set; }
        /// <summary>
        /// The field-group strings below are stored as given; this class neither parses nor
        /// validates them.
        /// </summary>
        public string AccountName { get; set; }
        public string TableName { get; set; }
        public string FieldGroup { get; set; }
        public string AddFieldGroup { get; set; }
        public string EditFieldGroup { get; set; }
        public string SearchFieldGroup { get; set; }
        public string SearchFieldAliasGroup { get; set; }
        public string WebShowFieldGroup { get; set; }
        public string MobileShowFieldGroup { get; set; }
        public string InterfaceName { get; set; }
        /// <summary>
        /// No range or uniqueness rule applies to Order here, so two configurations may share a
        /// value.
        /// </summary>
        public int Order { get; set; }
    }

    /// <summary>
    /// 台账呈现页面数据库实体，用于编辑时前端能回显的数据列表
    /// </summary>
    public class AccountPageModel
    {
        public AccountPageModel()
        {
            // An empty list lets callers add columns at once, though the public setter can still
            // replace it with null.
            WebRow = new List<TableColumn>();
        }

        /// <summary>
        /// 主键，自增
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 列表呈现列
        /// </summary>
        public List<TableColumn> WebRow { get; set; }
    }

    /// <summary>
    /// 单元格竖向字段-值
    /// </summary>
    public class TableColumn
    {
        public TableColumn()
        {
            FieldName = "";
            FieldValue = "";
            FontSize = "";
            FontColor = "";
            Weight = 0;
        }

        /// <summary>
        /// 左侧字段
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// 右侧字段值
        /// </summary>
        public string FieldValue { get; set; }
        /// <summary>
        /// FontSize and FontColor are free text; no unit or colour format is checked here.
        /// </summary>
        public string FontSize { get; set; }
        public string FontColor { get; set; }
        /// <summary>
        /// 排序权重
        /// </summary>
        public int Weight { get; set; }
    }

    /// <summary>
    /// 流程业务库Meta存储模型，存储由流程编辑项组成的可层叠的Meta列表
    /// </summary>
    public class FlowNodeMeta
    {
        public FlowNodeMeta()
        {
            // All three lists start empty and their lengths are independent; no index ties a
            // Values entry to a Groups entry.
            Groups = new List<SchemaGroup>();
            Values = new List<TableValue>();
            Modules = new List<AssistModule>();
        }
        public List<SchemaGroup> Groups { get; set; }
        public List<TableValue> Values { get; set; }
        public List<AssistModule> Modules { get; set; }
    }

    /// <summary>
    /// 流程编辑中某环节的辅助呈现模块
    /// </summary>
    public class AssistModule
    {
        /// <summary>
        /// Every string starts empty, so an unset ViewParam or MobileViewParam is "" rather than
        /// null.
        /// </summary>
        public AssistModule()
        {
            EventName = "";
            FlowName = "";
            NodeName = "";
            ViewLabel = "";
            ViewModule = "";
            ViewParam = "";
            MobileViewLabel = "";
            MobileViewModule = "";
            MobileViewParam = "";
            Order = 0;
        }
        /// <summary>
        /// 对应动作标识
        /// </summary>
        public string EventName { get; set; }
        public string FlowName { get; set; }
        public string NodeName { get; set; }
        /// <summary>
        /// Web端标签名
        /// </summary>
        public string ViewLabel { get; set; }
        /// <summary>
        /// Web前端对接能接受的模块名
        /// </summary>
        public string ViewModule { get; set; }
        /// <summary>
        /// 模块参数，Json格式，具体取决于模块细节
        /// </summary>
        public string ViewParam { get; set; }
        /// <summary>
        /// 移动端标签名
        /// </summary>
        public string MobileViewLabel { get; set; }
        /// <summary>
        /// 移动端对接能接受的模块名
        /// </summary>
        public string MobileViewModule { get; set; }
        /// <summary>
        /// 移动端模块参数
        /// </summary>
        public string MobileViewParam { get; set; }
        public int Order { get; set; }
    }
}
