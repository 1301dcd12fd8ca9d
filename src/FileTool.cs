/*
 * Wraps Spire.Xls workbooks for two jobs: reading the first worksheet of an Excel stream into a
 * DataTable, and converting an Excel file on disk to PDF. A third helper builds an upload folder
 * path under the configured root.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Http;
using Panda.Common;
using Panda.ConfCenter;
using Spire.Xls;
using System.Data;
using System.IO;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 文件操纵黑科技
    /// </summary>
    public class FileTool
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        /// <returns></returns>
        public static string FilePath()
        {
            // This only composes the path; nothing here checks that the folder exists or creates
            // it.
            return Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles");
        }

        /// <summary>
        /// 读取EXCEL文件为DataTable
        /// </summary>
        /// <param name="stream">EXCEL文档流</param>
        /// <returns>DataTable</returns>
        public static DataTable ReaderFileToDataTable(Stream stream)
        {
            Workbook wb = new Workbook();
            DataTable dt = new DataTable();

            // Disposing the StreamReader also disposes the caller's stream, so the stream cannot
            // be reused after this call. Only its BaseStream is handed to Spire, and the reader
            // itself never reads.
            using (StreamReader sr = new StreamReader(stream))
            {
                wb.LoadFromStream(sr.BaseStream);

                // Only the first worksheet is exported, and any other sheets in the workbook are
                // ignored.
                dt = wb.Worksheets[0].ExportDataTable();
            }

            return dt;
        }


        /// <summary>
        /// excel转pdf文件
        /// </summary>
        /// <param name="src"></param>
        /// <param name="target"></param>
        public static void ExcelToPdf(string src, string target)
        {
            Workbook wk = new Workbook();
            wk.LoadFromFile(src);
            wk.SaveToFile(target, Spire.Xls.FileFormat.PDF);
        }
    }
}
