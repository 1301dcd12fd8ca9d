// Stand-in for the Spire.XLS package (commercial, not served here): the workbook members FileTool calls. NPOI reads
// the .xls/.xlsx file; the PDF conversion writes the sheets' cell text as a plain table (see PdfText).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;

namespace Spire.Xls
{
    public enum FileFormat
    {
        PDF
    }

    public class Workbook
    {
        public WorksheetsCollection Worksheets { get; private set; } = new WorksheetsCollection(new List<Worksheet>());

        public void LoadFromStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            var book = WorkbookFactory.Create(copy);
            var evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            Worksheets = new WorksheetsCollection(Enumerable.Range(0, book.NumberOfSheets).Select(i => new Worksheet(book.GetSheetAt(i), evaluator)).ToList());
        }

        public void LoadFromFile(string fileName)
        {
            using (var file = File.OpenRead(fileName))
            {
                LoadFromStream(file);
            }
        }

        /// <summary>
        /// Saves the cell text of every sheet as a PDF, each sheet from a new page.
        /// </summary>
        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            PdfText.Write(fileName, Worksheets.Sheets.Select(s => s.Cells()).ToList());
        }
    }

    public class WorksheetsCollection
    {
        internal WorksheetsCollection(List<Worksheet> sheets)
        {
            Sheets = sheets;
        }

        internal List<Worksheet> Sheets { get; }

        public Worksheet this[int index] => Sheets[index];
    }

    public class Worksheet
    {
        private readonly ISheet sheet;
        private readonly IFormulaEvaluator evaluator;

        internal Worksheet(ISheet sheet, IFormulaEvaluator evaluator)
        {
            this.sheet = sheet;
            this.evaluator = evaluator;
        }

        /// <summary>
        /// The used range as a table of text: the first row gives the column names (Column1, … where blank).
        /// </summary>
        public DataTable ExportDataTable()
        {
            var table = new DataTable(sheet.SheetName);
            var cells = Cells();
            if (cells.Count == 0)
            {
                return table;
            }
            for (int i = 0; i < cells[0].Count; i++)
            {
                var name = string.IsNullOrWhiteSpace(cells[0][i]) ? "Column" + (i + 1) : cells[0][i].Trim();
                for (int n = 2; table.Columns.Contains(name); n++)
                {
                    name = cells[0][i].Trim() + n;
                }
                table.Columns.Add(name, typeof(string));
            }
            foreach (var row in cells.Skip(1))
            {
                table.Rows.Add(row.ToArray<object>());
            }
            return table;
        }

        /// <summary>
        /// The text of the used range, as Excel shows it, row by row.
        /// </summary>
        internal List<List<string>> Cells()
        {
            var rows = Enumerable.Range(sheet.FirstRowNum, sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum - sheet.FirstRowNum + 1)
                .Select(i => sheet.GetRow(i)).ToList();
            var used = rows.Where(r => r != null && r.FirstCellNum >= 0).ToList();
            if (used.Count == 0)
            {
                return new List<List<string>>();
            }
            int first = used.Min(r => (int)r.FirstCellNum);
            int last = used.Max(r => (int)r.LastCellNum);
            var formatter = new DataFormatter();
            return rows.Select(r => Enumerable.Range(first, last - first)
                .Select(c => r?.GetCell(c) == null ? "" : formatter.FormatCellValue(r.GetCell(c), evaluator)).ToList()).ToList();
        }
    }
}
