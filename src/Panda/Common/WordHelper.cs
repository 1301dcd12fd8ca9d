using NPOI.XWPF.UserModel;
using System.Collections.Generic;
using System.Linq;

namespace Panda.Common
{
    /// <summary>
    /// Word (.docx) report helpers on NPOI: fill a template's table, put values in its
    /// placeholders.
    /// </summary>
    public static class WordHelper
    {
        /// <summary>
        /// Fills the document's table number position (from 0), which the template holds, with
        /// the described rows and cells, its widths and heights.
        /// </summary>
        public static void GenalrateWordTable(this XWPFDocument doc, WordTable table, int position = 0)
        {
            var target = doc.Tables[position];
            target.Width = table.TotalWidth;
            while (target.NumberOfRows > table.Rows)
            {
                target.RemoveRow(target.NumberOfRows - 1);
            }
            while (target.NumberOfRows < table.Rows)
            {
                target.CreateRow();
            }
            for (int r = 0; r < table.Rows; r++)
            {
                var row = target.GetRow(r);
                var rowInfo = table.RowInfos[r];
                row.Height = rowInfo.RowHeigh;
                while (row.GetTableCells().Count > table.Cols)
                {
                    row.RemoveCell(row.GetTableCells().Count - 1);
                }
                while (row.GetTableCells().Count < table.Cols)
                {
                    row.CreateCell();
                }
                for (int c = 0; c < table.Cols; c++)
                {
                    var cell = row.GetCell(c);
                    var cellInfo = rowInfo.CellInfos[c];
                    while (cell.Paragraphs.Count > 0)
                    {
                        cell.RemoveParagraph(0);
                    }
                    // A cell holds at least one paragraph.
                    foreach (var text in cellInfo.Text.DefaultIfEmpty(""))
                    {
                        var paragraph = cell.AddParagraph();
                        paragraph.Alignment = cellInfo.ParagraphAlignment;
                        var run = paragraph.CreateRun();
                        run.SetText(text ?? "");
                        if (cellInfo.FontSize > 0)
                        {
                            run.FontSize = cellInfo.FontSize;
                        }
                    }
                }
            }
            var grid = target.GetCTTbl().tblGrid;
            while (grid.gridCol.Count < table.Cols)
            {
                grid.AddNewGridCol();
            }
            for (int c = 0; c < table.Cols; c++)
            {
                target.SetColumnWidth(c, table.ColWidths[c]);
            }
        }

        /// <summary>
        /// Puts each value of the dictionaries in place of its placeholder {key}, in the body's
        /// paragraphs and tables, in the style given with it.
        /// </summary>
        public static void ReplaceTemplateKey(this XWPFDocument doc, List<TemplateReplaceM> replaces)
        {
            var paragraphs = doc.Paragraphs.Concat(doc.Tables.SelectMany(t => t.Rows).SelectMany(r => r.GetTableCells()).SelectMany(c => c.Paragraphs)).ToList();
            foreach (var paragraph in paragraphs)
            {
                foreach (var replace in replaces)
                {
                    foreach (var pair in replace.dic)
                    {
                        Replace(paragraph, "{" + pair.Key + "}", pair.Value, replace.style);
                    }
                }
            }
        }

        private static void Replace(XWPFParagraph paragraph, string placeholder, string value, Style style)
        {
            TextSegment segment;
            while ((segment = paragraph.SearchText(placeholder, new PositionInParagraph())) != null)
            {
                // Word may split the placeholder over several runs: their text is joined in the
                // first, then cut into the text before, the value in its own run, and the rest.
                var first = paragraph.Runs[segment.BeginRun];
                var text = string.Concat(paragraph.Runs.Skip(segment.BeginRun).Take(segment.EndRun - segment.BeginRun + 1).Select(r => r.Text));
                for (int i = segment.EndRun; i > segment.BeginRun; i--)
                {
                    paragraph.RemoveRun(i);
                }
                var at = text.IndexOf(placeholder);
                first.SetText(text.Substring(0, at), 0);
                var valueRun = NewRun(paragraph, segment.BeginRun + 1);
                CopyFont(first, valueRun);
                valueRun.SetText(value ?? "");
                if (style != null && style.FontSize > 0)
                {
                    valueRun.FontSize = style.FontSize;
                }
                valueRun.Underline = style?.UnderlinePatterns ?? UnderlinePatterns.None;
                var rest = text.Substring(at + placeholder.Length);
                if (rest != "")
                {
                    var restRun = NewRun(paragraph, segment.BeginRun + 2);
                    CopyFont(first, restRun);
                    restRun.SetText(rest);
                }
            }
        }

        /// <summary>
        /// A new run at position index. NPOI's InsertNewRun writes a run inserted after the
        /// last one of a loaded paragraph at its start, so that one is appended instead.
        /// </summary>
        private static XWPFRun NewRun(XWPFParagraph paragraph, int index)
        {
            return index < paragraph.Runs.Count ? paragraph.InsertNewRun(index) : paragraph.CreateRun();
        }

        private static void CopyFont(XWPFRun from, XWPFRun to)
        {
            if (from.FontFamily != null)
            {
                to.FontFamily = from.FontFamily;
            }
            if (from.FontSize > 0)
            {
                to.FontSize = from.FontSize;
            }
            to.IsBold = from.IsBold;
        }
    }
}
