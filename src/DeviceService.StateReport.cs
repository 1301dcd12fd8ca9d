/*
 * Builds a status report for the devices of one device type by joining that type's account table
 * to its real-time table. The report comes back either as a paged list of DeviceState objects or
 * as an .xls file stream. GetDeviceStateReport and ExportDeviceStateReport both get their SQL from
 * GetDeviceStateSql, which checks the query, drops requested extra columns the account table
 * lacks, checks the sort clause and appends the filters. GetDeviceStateSql also writes corrected
 * paging and sort values back into the query, and callers read those values afterwards. For paged
 * requests, _dapperService.GetPageSql wraps the SQL, and the export writes the rows into a
 * workbook inside a new per-call folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Common.Logger;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore;
using System.Text.Json;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Panda.Common.FileUploadRequest;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        public async Task<PagedList<DeviceState>> GetDeviceStateReport(Q_DeviceState query)
        {
                // This call must come first, because it resets invalid paging to page 1 of 50 and
                // fills in a default sort, and the lines below read those values from the query.
                var ret = await GetDeviceStateSql(query);
                var sql = ret.Item1;
                var cols = ret.Item2;
                PagedList<DeviceState> result = new PagedList<DeviceState>();
                // The count runs on the unpaged SQL, so TotalCount is the full filtered row count
                // and not the size of one page.
                result.TotalCount = await _dapperService.QueryCountAsync(sql.ToString());
                if (!query.isAll)
                {
                    var sqlpage = _dapperService.GetPageSql(sql.ToString(), query.sortFieldsAndDirection, query.pageIndex,
                        query.pageSize);
                    // The builder is reused for the paged SQL only after the count has already
                    // read the unpaged text.
                    sql.Clear();
                    sql.Append(sqlpage);
                    result.PageIndex = query.pageIndex;
                    result.PageSize = query.pageSize;
                }

                var dt = await _dapperService.QueryAsync(sql.ToString());
                var list = new List<DeviceState>();
                if (dt == null || dt.Rows.Count <= 0)
                {
                    return new PagedList<DeviceState>(list, query.pageIndex, query.pageSize, result.TotalCount, query.isAll, "");
                }

                foreach (DataRow dr in dt.Rows)
                {
                    var device = new DeviceState();
                    device.Code =DBTool.ToString(dr["编码"]);
                    device.Name = DBTool.ToString(dr["设备名称"]);
                    // Any value other than the text "1" shows as offline, including devices with
                    // no real-time row.
                    device.IsOnline = DBTool.ToString(dr["是否在线"]).Equals("1")?"在线":"离线";
                    device.Position =DBTool.ToString( dr["详细地址"]);
                    device.OnlineTime =DBTool.ToString( dr["在线时长"]);
                    // The left join leaves 采集时间 null for devices that have no real-time row, so
                    // DBNull is mapped to a null time.
                    if (DBNull.Value==dr["采集时间"])
                    {
                        device.HappenTime = null;
                    }
                    else
                    {
                        device.HappenTime =DBTool.ToDateTime( DBTool.ToString( dr["采集时间"]));
                    }
                    // 更新时间 and 录入时间 are not base columns of the select and appear only when Fields
                    // asks for them, so their presence is checked first.
                    if (dr.Table.Columns.Contains("更新时间"))
                    {
                        if (DBNull.Value==dr["更新时间"])
                        {
                            device.UpdateTime = null;
                        }
                        else
                        {
                            device.UpdateTime =DBTool.ToDateTime( DBTool.ToString( dr["更新时间"]));
                        }
                    }

                    if (dr.Table.Columns.Contains("录入时间"))
                    {
                        if (DBNull.Value==dr["录入时间"])
                        {
                            device.EntryTime = null;
                        }
                        else
                        {
                            device.EntryTime =DBTool.ToDateTime( DBTool.ToString( dr["录入时间"]));
                        }
                    }
                    device.Info = new Dictionary<string, string>();
                    // Info holds only the extra columns; base columns and repeated names were
                    // removed by the Except in GetDeviceStateSql, so Add never meets a duplicate
                    // key.
                    cols.ForEach(col => {
                        device.Info.Add(col,DBTool.ToString(dr[col]));
                    });
                    result.list.Add(device);
                }
                result.PageIndex = query.pageIndex;
                result.PageSize = query.pageSize;
                // Worked example: 101 rows with page size 50 give (101 + 49) / 50 = 3 pages. An
                // export-all query with pageIndex 0 instead reports TotalPages equal to
                // TotalCount.
                result.TotalPages = (result.TotalCount == 0||result.PageIndex==0||result.PageSize<=0) ? result.TotalCount : (result.TotalCount + result.PageSize - 1) / result.PageSize;
                return result;
        }

        /// <summary>
        /// Returns the unpaged SQL builder together with the list of extra columns it selects,
        /// which the callers use to fill Info.
        /// </summary>
        private async Task<Tuple<StringBuilder,List<string>>> GetDeviceStateSql(Q_DeviceState query)
        {
                // Paging values are corrected only for paged queries; a query for all rows keeps
                // whatever it was given.
                if (!query.isAll)
                {
                    if (query.pageIndex <= 0 || query.pageSize <= 0)
                    {
                        query.pageIndex = 1;
                        query.pageSize = 50;
                    }
                }

                if (string.IsNullOrEmpty(query.DeviceType))
                {
                    throw new Exception("设备类型不能为空!");
                }

                var deviceType = await _businessService.GetSelfDeviceTypeConfig(query.DeviceType, "");

                if (deviceType== null)
                {
                    throw new Exception("设备类型"+query.DeviceType+"不存在!");
                }

                List<string> cols = new List<string>();
                var result = new PagedList<DeviceState>();
                if (!string.IsNullOrEmpty(query.Fields))
                {
                    // The comma-separated result is treated as the names to drop from Fields, so
                    // only columns that pass the check reach the SQL.
                    var noCol = await _dapperService.ExistColumns(deviceType.AccountTableName, query.Fields, true);
                    var noColList =string.IsNullOrEmpty(noCol) ? new List<string>():noCol.Split(",").ToList();
                    cols = query.Fields.Split(",").ToList().Where(c => !noColList.Contains(c)).ToList();
                }

                // The base columns are selected separately and are removed here. Except also
                // returns distinct names, so a column listed twice in Fields is selected only
                // once.
                cols = cols.Except(new List<string>()
                    {"编码", "设备简称", "设备名称", "详细地址", "是否在线", "在线时长", "采集时间"}).ToList();
                List<string> newCols =new List<string>();
                for (int i = 0; i < cols.Count; i++)
                {
                    // The a. prefix ties each extra column to the account table alias used in the
                    // select.
                    newCols.Add("a."+cols[i]);
                }

                if (string.IsNullOrEmpty(query.sortFieldsAndDirection) )
                {
                    query.sortFieldsAndDirection= " 编码 desc ";
                }

                // Sorting is allowed only by output columns: the fixed ones plus the extra columns
                // that passed the checks above.
                var sortableCols = new List<string>()
                    {"设备名称", "编码", "采集时间", "详细地址", "是否在线", "在线时长"};
                sortableCols.AddRange(cols);
                query.sortFieldsAndDirection = NormalizeSortFields(query.sortFieldsAndDirection, sortableCols);
                
                var permissionSql = "";
                // The permission join is added only when access checking is on and the user id is
                // positive. The inner join keeps only the devices whose codes the permission
                // subquery returns.
                if (query.UserAccess&&query.UserID >0)
                {
                    var _permissionSql = await _businessService.GetPermissionSql(query.UserID, "", 0);
                    if (!string.IsNullOrWhiteSpace(_permissionSql))
                    {
                        permissionSql +=
                            $" inner join ({_permissionSql}) per on per.设备编码 = a.编码 ";
                    }
                }
                var sql = new StringBuilder();
                // The name column shows the short name when one is set and the full name
                // otherwise. Devices with no real-time row are kept by the left join, and rows
                // whose delete flag is null count as not deleted.
                sql.Append($" select case when a.设备简称 is null then a.设备名称 else a.设备简称 end as '设备名称',a.编码,b.采集时间,a.详细地址 " +(newCols.Count > 0?(","+string.Join(',',newCols)):"")+$",b.是否在线,b.在线时长 from {deviceType.AccountTableName}  a\r\n                            {permissionSql}                             \r\n                            left join {deviceType.RealTimeTableName} b\r\n                             on a.编码 = b.设备编码  where isnull(a.是否删除,0) = 0 ");

                // Any other OnlineState value adds no filter. isnull makes a device with no
                // real-time row count as offline.
                switch (query.OnlineState)
                {
                    case "在线":
                        sql.Append(" AND isnull(b.是否在线,0) = 1 ");
                        break;
                    case "离线":
                        sql.Append(" AND isnull(b.是否在线,0) = 0 ");
                        break;
                }
                if (!string.IsNullOrEmpty(query.QueryInfo))
                {
                    // The search text is matched as a substring of the short name, the name, the
                    // code and the collection code.
                    var queryInfo = EscapeSqlLiteral(query.QueryInfo);
                    sql.Append(" AND (设备简称 like '%" + queryInfo + "%' OR 设备名称 like  '%" + queryInfo + "%' OR 编码 like '%" + queryInfo + "%' OR 采集编码 like '%" + queryInfo + "%') ");
                }

                if (!string.IsNullOrEmpty(query.BelongArea))
                {
                    sql.Append("  AND a.所属片区 = '" + EscapeSqlLiteral(query.BelongArea) + "' ");
                }
                if (!string.IsNullOrEmpty(query.BelongWater))
                {
                    sql.Append("  AND a.所属水厂 = '" + EscapeSqlLiteral(query.BelongWater) + "' ");
                }
            return  new Tuple<StringBuilder, List<string>>(sql, cols);
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal; for example, the
        /// input a'b becomes a''b.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Checks each comma-separated sort item and rebuilds the clause; for example, "编码 DESC,
        /// [设备名称]" becomes " 编码 DESC,[设备名称] ". An item with more than two words, an unknown column
        /// or a direction other than asc or desc throws. If nothing usable is left, the default "
        /// 编码 desc " is returned.
        /// </summary>
        private static string NormalizeSortFields(string sortFieldsAndDirection, IEnumerable<string> columns)
        {
            var allowed = new HashSet<string>(columns, StringComparer.OrdinalIgnoreCase);
            var parts = new List<string>();
            foreach (var item in sortFieldsAndDirection.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                // A null separator array splits on any whitespace, so runs of spaces between the
                // column and the direction are allowed.
                var tokens = item.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                {
                    continue;
                }
                // Brackets are stripped only for the check against the allowed names; the token is
                // kept as written in the output.
                if (tokens.Length > 2 || !allowed.Contains(tokens[0].Trim('[', ']')))
                {
                    throw new Exception("排序字段" + item.Trim() + "无效!");
                }
                var part = tokens[0];
                if (tokens.Length == 2)
                {
                    if (!tokens[1].Equals("asc", StringComparison.OrdinalIgnoreCase) &&
                        !tokens[1].Equals("desc", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("排序字段" + item.Trim() + "无效!");
                    }
                    part += " " + tokens[1];
                }
                parts.Add(part);
            }
            if (parts.Count == 0)
            {
                return " 编码 desc ";
            }
            return " " + string.Join(",", parts) + " ";
        }

        /// <summary>
        /// Uses the same SQL as the paged report but skips the count. Only the single requested
        /// page is exported unless isAll is set.
        /// </summary>
        public async Task<Stream> ExportDeviceStateReport(string DeviceType, int UserID, bool UserAccess, string QueryInfo, string Fields, string OnlineState, int pageIndex, int pageSize, string sortFieldsAndDirection, bool isAll, string belongArea, string belongWater)
        {
            var query = new Q_DeviceState(DeviceType, UserID, UserAccess, QueryInfo, Fields, OnlineState, pageIndex, pageSize, sortFieldsAndDirection, isAll, belongArea, belongWater);
            var ret = await GetDeviceStateSql(query);
            var sql = ret.Item1;

            if (!query.isAll)
            {
                var sqlpage = _dapperService.GetPageSql(sql.ToString(), query.sortFieldsAndDirection, query.pageIndex,
                    query.pageSize);
                sql.Clear();
                sql.Append(sqlpage);
            }

            var dt = await _dapperService.QueryAsync(sql.ToString());
            // The paging SQL's row number r is no column of the report.
            if (dt != null && dt.Columns.Contains("r")) dt.Columns.Remove("r");
            // Export2Excel returns a path relative to the temporary root, so it is combined with
            // that same root again here.
            var path = await Export2Excel(dt, query.DeviceType + "_" + DateTime.Now.ToString("yyyy-MM-dd"),
                ConfigPath.CityTempSolutionPath);
            // The caller owns the returned stream and must dispose of it.
            return File.OpenRead(Path.Combine(ConfigPath.CityTempSolutionPath, path));
        }
        
        private  async Task<string> Export2Excel(DataTable dataTable, string TableName, string path)
        {
            if (dataTable == null)
            {
                return "暂无数据需要导出！";
            }
            string filePath = "";
            // Each export goes into its own GUID folder, so two exports with the same type and
            // date do not overwrite each other.
            string uid = Guid.NewGuid().ToString();
            var downloadpath = Path.Combine(path, "ExcelExport",uid);
                var newFileName =  TableName + ".xls";
                try
                {
                    filePath = downloadpath  ;
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("获取或创建下载目录失败:"+e.ToString());
                }
                string pathfile = Path.Combine(filePath, newFileName);

                try
                {
                    HSSFWorkbook workbook = new HSSFWorkbook();
                    DocumentSummaryInformation dsi = PropertySetFactory.CreateDocumentSummaryInformation();
                    dsi.Company = "TalsaRa";
                    SummaryInformation si = PropertySetFactory.CreateSummaryInformation();
                    si.Author = "TalsaRa"; //填加xls文件作者信息
                    si.LastAuthor = "TalsaRa"; //填加xls文件最后保存者信息
                    si.CreateDateTime = DateTime.Now;

                    workbook.DocumentSummaryInformation = dsi;
                    workbook.SummaryInformation = si;

                    HSSFCellStyle dateStyle = workbook.CreateCellStyle() as HSSFCellStyle;
                    HSSFFont valueFont = workbook.CreateFont() as HSSFFont;
                    // Each sheet holds up to 65535 data rows below its header row. For example,
                    // 70000 rows give pagecount 1: Sheet0 gets rows 0 to 65534 and Sheet1 gets
                    // rows 65535 to 69999.
                    int pagecount = dataTable.Rows.Count / 65535;
                    for (int sheetnum = 0; sheetnum <= pagecount; sheetnum++)
                    {
                        HSSFSheet sheet = workbook.CreateSheet("Sheet" + sheetnum.ToString()) as HSSFSheet;
                        for (int i = 0; i < dataTable.Columns.Count; i++)
                        {
                            if (sheet.GetRow(0) == null)
                            {
                                sheet.CreateRow(0);
                            }
                            sheet.GetRow(0).CreateCell(i).SetCellValue(dataTable.Columns[i].ColumnName);
                            // One bold style object is shared by every header cell in the
                            // workbook.
                            valueFont.IsBold = true;
                            dateStyle.SetFont(valueFont);
                            sheet.GetRow(0).GetCell(i).CellStyle = dateStyle;
                            // Column width is counted in 1/256 of a character, so 20 * 320 = 6400
                            // is about 25 characters.
                            sheet.SetColumnWidth(i, 20 * 320);
                        }

                        for (int i = 0; i < 65535; i++)
                        {
                            int rowIndex = i + 1;
                            // Maps the row on this sheet to the table row; for example, sheet 1, i
                            // 4 reads table row 65539.
                            int curIndex = sheetnum * 65535 + i;
                            if (curIndex >= dataTable.Rows.Count)
                            {
                                break;
                            }

                            for (int j = 0; j < dataTable.Columns.Count; j++)
                            {
                                if (sheet.GetRow(rowIndex) == null)
                                {
                                    sheet.CreateRow(rowIndex);
                                }

                                // Every value is written as text through ToString, so numbers and
                                // dates become strings and DBNull becomes an empty cell.
                                sheet.GetRow(rowIndex).CreateCell(j).SetCellValue(dataTable.Rows[curIndex][j].ToString());
                            }
                        }
                    }

                    FileStream file2003 = new FileStream(pathfile, FileMode.Create);
                    workbook.Write(file2003);
                    file2003.Close();
                    // The returned path uses forward slashes and is relative to the folder passed
                    // in.
                    return "ExcelExport/"+uid+"/"+ TableName + ".xls";
                }
                catch (Exception ex)
                {
                    throw new Exception("excel导出报错：" + ex.ToString());
                }
                
        }
    }
}
