using NPOI.HSSF.UserModel;
using System;
using System.Data;
using System.IO;

namespace Panda.Common
{
    public static class ExcelHelper
    {
        /// <summary>
        /// Writes the table, a header row of its column names first, to directory/fileName.xls
        /// and returns the file's name within directory. The callers offer the file as .xls
        /// and refuse more than 60000 rows, so it is the old Excel format.
        /// </summary>
        public static string Export2Excel(DataTable table, string fileName, string directory)
        {
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            var header = sheet.CreateRow(0);
            for (int c = 0; c < table.Columns.Count; c++)
            {
                header.CreateCell(c).SetCellValue(table.Columns[c].ColumnName);
            }
            for (int r = 0; r < table.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    var value = table.Rows[r][c];
                    var cell = row.CreateCell(c);
                    var code = Convert.GetTypeCode(value);
                    if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                    {
                        cell.SetCellValue(Convert.ToDouble(value));
                    }
                    else
                    {
                        cell.SetCellValue(code == TypeCode.DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : DBTool.ToString(value));
                    }
                }
            }
            Directory.CreateDirectory(directory);
            var name = fileName + ".xls";
            using (var stream = new FileStream(Path.Combine(directory, name), FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
            return name;
        }
    }
}
