using NPOI.XWPF.UserModel;
using System.Collections.Generic;

namespace Panda.Common
{
    /// <summary>
    /// A table for WordHelper.GenalrateWordTable: its size, widths (twips) and rows.
    /// </summary>
    public class WordTable
    {
        public int Rows { get; set; }

        public int Cols { get; set; }

        public int TotalWidth { get; set; }

        public List<ulong> ColWidths { get; set; }

        public List<RowInfo> RowInfos { get; set; }
    }

    public class RowInfo
    {
        /// <summary>
        /// Row height in twips.
        /// </summary>
        public int RowHeigh { get; set; }

        public List<CellInfo> CellInfos { get; set; }
    }

    public class CellInfo
    {
        /// <summary>
        /// One paragraph for each entry.
        /// </summary>
        public List<string> Text { get; set; }

        public int FontSize { get; set; }

        public ParagraphAlignment ParagraphAlignment { get; set; } = ParagraphAlignment.CENTER;
    }

    /// <summary>
    /// Values for a template's placeholders {key}, and the style of the text put in.
    /// </summary>
    public class TemplateReplaceM
    {
        public Dictionary<string, string> dic { get; set; }

        public Style style { get; set; }
    }

    public class Style
    {
        public int FontSize { get; set; }

        public UnderlinePatterns UnderlinePatterns { get; set; } = UnderlinePatterns.None;
    }
}
