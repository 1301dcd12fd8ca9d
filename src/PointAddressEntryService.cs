/*
 * Reads address-scheme entries and schemes with parameterised SQL, adding a where condition only
 * for each filter that is set. Entries come back ordered by scheme, group order and sort, and
 * deleted entries and deleted schemes are left out.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.ConfCenter;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 点位方案服务类
    /// </summary>
    public class PointAddressEntryService : IPointAddressEntryService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IDapperService _dapperService;
        public PointAddressEntryService(IDapperService dapperService)
        {
            _dapperService = dapperService;
        }
        public async Task<IEnumerable<PointAddressEntryModel>> GetPointAddressEntryModelAsync(int versionId, int id,string deviceType)
        {
            // The 1=1 lets each optional filter be appended with a leading and.
            string wstr = " where 1=1 and ISNULL(a.是否删除,0)=0 and c.FIsDelete=0";

            if (versionId>0)
            {
                wstr += " and a.版本ID = @versionId";
            }

            // An id of zero or below means no id filter, and the same holds for versionId.
            if (id > 0)
            {
                wstr += " and a.ID = @id";
            }

            if (!string.IsNullOrEmpty(deviceType))
            {
                wstr += " and c.FName in @deviceTypes";
            }

            var statusStr = ",'' StatusName";

            // The status column is selected only when PointAddressEntry has it; otherwise an empty
            // StatusName keeps the result shape the same.
            if (await _dapperService.ExistColumn("PointAddressEntry", "状态指标") == true)
            {
                 statusStr = ", 状态指标 StatusName";
            }

            // The left join keeps entries that have no group, and their GroupName comes back null.
            var sql = $@"select a.ID,a.版本ID VersionID, a.名称 Name, a.数据源地址 DataSource, a.倍率 Rate, a.是否激活 IsActive,a.表格显示 InTable,
                            a.是否写入 IsWrite, a.值描述 ValDesc, a.sort, a.传感器类型ID SensorTypeID, b.分组名称  GroupName {statusStr}
                            from PointAddressEntry a join PointAddress c on a.版本ID = c.ID
                            left join 配置_点表分组配置表 b on a.点位分组ID = b.ID 
                            {wstr}";

            sql += " order by a.版本ID, b.分组排序, a.sort ";

            // deviceType is split on commas for the in list, so "A,B" matches FName A or B; when
            // deviceType is null or empty the filter is never added.
            return await _dapperService.QueryAsync<PointAddressEntryModel>(sql, new { versionId, id, deviceTypes = deviceType?.Split(',') });
        }
        
         public async Task<IEnumerable<PointAddressModel>> GetPointAddressModelAsync(string code, int id)
        {
            var sql = @"SELECT b.Code,a.ID,a.FName Name,a.FVersion Version,FNote Note FROM PointAddress a,SCADA_Station b where 1=1 and a.ID=b.AddrSchemeID and FIsDelete=0 and ISNULL(是否删除,0)=0";
            if (!string.IsNullOrWhiteSpace(code))
            {
                sql += " and b.Code in @Code";
            }

            if (id > 0)
            {
                sql += " and a.ID = @ID ";
            }

            return await _dapperService.QueryAsync<PointAddressModel>(sql, new { ID = id, Code = DBTool.ToStringArray(code)}, null, null);
        }
    }
}
