using Panda.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 水厂化验室查询
    /// </summary>
    public interface IWaterQualityService : IScopedAutoDIable
    {
        /// <summary>
        /// 修改报表方案配置
        /// </summary>
        /// <param name="scheme"></param>
        /// <returns></returns>
        Task<string> EditReportScheme(RecordScheme scheme);
        /// <summary>
        /// 报表方案配置查询
        /// </summary>
        /// <returns></returns>
        Task<List<RecordScheme>> GetRecordSchemes(string schemeName,string UseScope);

        /// <summary>
        /// 获取报表标准
        /// </summary>
        /// <returns></returns>
        Task<List<WaterStandard>> GetWaterStandard();

        /// <summary>
        /// 获取表模板
        /// </summary>
        /// <returns></returns>
        Task<List<ReportTemplate>> GetReportTemplates(string  name, int schemeId, string assignmentType="方案录入");

        /// <summary>
        /// 获取模板参数
        /// </summary>
        /// <returns></returns>
        Task<List<ReportSettings>> GetSchemeTemplateParam(int schemeId);

        /// <summary>
        /// 修改模板参数
        /// </summary>
        /// <returns></returns>
        Task EditchemeTemplateParam(ReportSettingModel m);


        /// <summary>
        /// 水质化验结果生成
        /// </summary>
        /// <returns></returns>
        Task<string> GetWaterSimblyResult(string time,string type);

        /// <summary>
        /// 水质化验结果统计
        /// </summary>
        /// <returns></returns>
        Task<SampleResultStatic> GetSampleResultStatic(string bussinessQuery, string sampleQuery, DateTime? dateFrom, DateTime? dateTo,int? pageIndex,int? pageSize,bool userAccess,int userID);
        /// <summary>
        /// 水质化验统计
        /// </summary>
        /// <returns></returns>
        Task<WataerStatic> GetWaterTestStaic(string type, string deviceType, bool userAccess,int userID);
        /// <summary>
        /// 水质化验考核结果统计
        /// </summary>
        /// <returns></returns>
        Task<PagedList<WaterStaicDetail>> GetWaterTestPageList(WaterStaticQuery q);
        /// <summary>
        /// 获取化验任务
        /// </summary>
        /// <returns></returns>
        Task<PagedList<TestTaskInfo>> GetSampleRecord(Q_Record m);
        /// <summary>
        /// 编辑化验任务
        /// </summary>
        /// <returns></returns>
        void EditSampleRecord(TestTaskInfo info);
        /// <summary>
        /// 删除化验任务
        /// </summary>
        /// <returns></returns>
        Task DelSampleRecord(int id);
        /// <summary>
        /// 水质检测数据(客户)
        /// </summary>
        /// <returns></returns>
        Task<string> GreateWaterTestedReport(int recordID, bool isPdf);
        /// <summary>
        /// 生成水质检测数据(客户)
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="isPdf"></param>
        /// <returns></returns>
        Task<string> GreateWaterTesteFormat(int recordID, bool isPdf);

        /// <summary>
        /// 生成水质检测数据附件
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="isPdf"></param>
        /// <returns></returns>
        Task<string> GreateWaterAppx(int recordID, bool isPdf,string appxName);
        /// <summary>
        /// 生成化验表
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="isPdf"></param>
        /// <returns></returns>
        Task<string> GreateWaterReport(int recordID, bool isPdf);



    }
}
