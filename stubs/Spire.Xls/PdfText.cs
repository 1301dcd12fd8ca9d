// Stand-in for the Spire.XLS package (commercial, not served here): its Excel-to-PDF conversion, reduced to the
// cell text laid out as a plain table. No font on this machine has Chinese glyphs, so the text uses the PDF
// reader's own Chinese font (STSong-Light, UCS-2 codes) rather than an embedded one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Spire.Xls
{
    internal static class PdfText
    {
        /// <summary>
        /// Pages are always A4 with 36-point margins. Column widths come from character counts, and
        /// the font shrinks until the widest row fits. Spire.XLS instead lays out pages from the
        /// sheet's own column widths and page setup.
        /// </summary>
        private const double PageWidth = 595, PageHeight = 842, Margin = 36;

        /// <summary>
        /// Writes one table per sheet (rows of cell text), each from a new A4 page, the font made small
        /// enough for the widest row to fit.
        /// </summary>
        public static void Write(string path, List<List<List<string>>> sheets)
        {
            var pages = new List<string>();
            foreach (var rows in sheets)
            {
                var cells = rows.Select(r => r.Select(c => (c ?? "").Replace('\r', ' ').Replace('\n', ' ')).ToList()).ToList();
                int columns = cells.Count == 0 ? 0 : cells.Max(r => r.Count);
                var widths = Enumerable.Range(0, columns).Select(i => cells.Max(r => i < r.Count ? Ems(r[i]) : 0) + 1).ToList();
                double size = Math.Min(10, (PageWidth - 2 * Margin) / Math.Max(widths.Sum(), 1));
                double line = size * 1.4;
                int perPage = (int)((PageHeight - 2 * Margin) / line);
                for (int start = 0; start == 0 || start < cells.Count; start += perPage)
                {
                    var content = new StringBuilder();
                    double y = PageHeight - Margin - size;
                    foreach (var row in cells.Skip(start).Take(perPage))
                    {
                        double x = Margin;
                        for (int i = 0; i < row.Count; i++)
                        {
                            if (row[i].Length > 0)
                            {
                                content.Append(Invariant($"BT /F1 {size:0.##} Tf {x:0.##} {y:0.##} Td <{Hex(row[i])}> Tj ET\n"));
                            }
                            x += widths[i] * size;
                        }
                        y -= line;
                    }
                    pages.Add(content.ToString());
                }
            }

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (7 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H /DescendantFonts [4 0 R] /ToUnicode 6 0 R >>",
                "<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >>"
                    + " /FontDescriptor 5 0 R /DW 1000 /W [1 95 500] >>",
                "<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880] /ItalicAngle 0 /Ascent 880 /Descent -120"
                    + " /CapHeight 880 /StemV 93 >>",
                Stream(ToUnicode())
            };
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add(Invariant($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {PageWidth} {PageHeight}] /Resources << /Font << /F1 3 0 R >> >> /Contents {8 + 2 * i} 0 R >>"));
                objects.Add(Stream(pages[i]));
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(pdf.ToString()));
        }

        /// <summary>
        /// Width in ems: ASCII characters are half as wide as Chinese ones.
        /// </summary>
        private static double Ems(string text)
        {
            return text.Sum(c => c < 0x80 ? 0.5 : 1.0);
        }

        private static string Hex(string text)
        {
            return string.Concat(text.Select(c => char.IsSurrogate(c) ? "003F" : ((int)c).ToString("X4")));
        }

        private static string Stream(string content)
        {
            return "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream";
        }

        /// <summary>
        /// The codes are UCS-2, so each maps to the same Unicode value.
        /// </summary>
        private static string ToUnicode()
        {
            var cmap = new StringBuilder("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n"
                + "/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n"
                + "1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
            for (int start = 0; start < 256; start += 100)
            {
                int count = Math.Min(100, 256 - start);
                cmap.Append(count).Append(" beginbfrange\n");
                for (int high = start; high < start + count; high++)
                {
                    cmap.Append($"<{high:X2}00> <{high:X2}FF> <{high:X2}00>\n");
                }
                cmap.Append("endbfrange\n");
            }
            return cmap.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend").ToString();
        }

        private static string Invariant(FormattableString text)
        {
            return text.ToString(CultureInfo.InvariantCulture);
        }
    }
}
