/*
 * Data classes for posting flow work. FlowInfoPostParam bundles a FlowNodeMeta and a CaseInfo, and
 * its constructor creates both so callers can set their fields straight away. FlowCenterData and
 * CaseInfo give most strings empty values and numbers fixed starting values in their constructors,
 * so new objects rarely hold nulls.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class FlowCenterData
    {
        /// <summary>
        /// Every string except NodeAliasName and ViewModule starts empty rather than null. Those
        /// two stay null, and ActivityId stays 0, unless set.
        /// </summary>
        public FlowCenterData()
        {
            BusinessType = "";
            EventName = "";
            TableName = "";
            BizCode = "";
            FieldGroup = "";
            FlowName = "";
            NodeName = "";
            OperType = "";
            HandoverMode = "";
            IsCreate = 0;
            EventPhoto = "";
        }
        public string BusinessType { get; set; }
        public string EventName { get; set; }

        public string TableName { get; set; }

        public string FieldGroup { get; set; }

        public string BizCode { get; set; }

        public string FlowName { get; set; }

        public string NodeName { get; set; }

        public string NodeAliasName { get; set; }

        public int ActivityId { get; set; }

        public string OperType { get; set; }
        public string HandoverMode { get; set; }
        public int IsCreate { get; set; }

        public string ViewModule { get; set; }
        public string EventPhoto { get; set; }
    }


    public class FlowInfoPostParam
    {
        /// <summary>
        /// Creating both members here means flowNodeMeta and caseInfo are never null on a new
        /// object; Id stays 0.
        /// </summary>
        public FlowInfoPostParam()
        {
            flowNodeMeta = new FlowNodeMeta();
            caseInfo = new CaseInfo();
        }

        public FlowNodeMeta flowNodeMeta { get; set; }
        public CaseInfo caseInfo { get; set; }
        public int Id { get; set; }
    }

    public class CaseInfo
    {
        /// <summary>
        /// UserID and Direction start at 1, while StepID, CloseEvent, IsCreate and ToFinishCase
        /// start at 0. BackToNode gets a fixed placeholder text, and every other string starts
        /// empty. ActivityId and IsVirtualNode are not assigned and stay 0.
        /// </summary>
        public CaseInfo()
        {
            UserID = 1;
            StepID = 0;
            CaseNo = "";
            FlowName = "";
            NodeName = "";
            Undertakeman = "";
            Opinion = "";
            Direction = 1;
            TableGroup = "";
            Station = "";
            RoleInfo = "";
            CloseEvent = 0;
            UpdateEvent = "";
            AddappointHandRols = "";
            OperType = "";
            BackToNode = "(上一节点)";
            BizCode = "";
            EventCode = "";
            EventName = "";
            EventMainTable = "";
            FieldGroup = "";
            IsCreate = 0;
            InterfaceConfig = "";
            ToFinishCase = 0;
        }
        public int UserID { get; set; }
        public int StepID { get; set; }

        public string CaseNo { get; set; }

        public string FlowName { get; set; }

        public string NodeName { get; set; }

        public string Undertakeman { get; set; }

        public string Opinion { get; set; }

        public int Direction { get; set; }

        public string TableGroup { get; set; }

        public string Station { get; set; }
        //临时字段，角色信息
        public string RoleInfo { get; set; }

        public int CloseEvent { get; set; }

        public string UpdateEvent { get; set; }

        public string AddappointHandRols { get; set; }

        public string OperType { get; set; }

        public string BackToNode { get; set; }

        /// <summary>
        /// 业务编码  AF + 雷达ID+时间
        /// </summary>
        public string BizCode { get; set; }

        public string EventCode { get; set; }

        public string EventName { get; set; }

        public string EventMainTable { get; set; }

        public string FieldGroup { get; set; }

        public int IsCreate { get; set; }

        public string InterfaceConfig { get; set; }

        public int ToFinishCase { get; set; }

        public int ActivityId { get; set; }

        public int IsVirtualNode { get; set; }

        /// <summary>
        /// Starts as an empty list, so IDs can be added without a null check.
        /// </summary>
        public List<int> CarbonCopyPeopleList { get; set; } = new List<int>();
    }
}
