using NPOI.XWPF.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Panda.Common
{
    /// <summary>
    /// Word to PDF. Aspose, which the name recalls, needs a paid licence and is not used: the
    /// document's text, paragraph by paragraph and table row by row, is written to a plain PDF
    /// with PDFsharp.
    /// </summary>
    public static class AsposeHelper
    {
        private const double Margin = 50;

        /// <summary>
        /// PDFsharp finds no system fonts on Linux, so it is handed font files: DejaVu Sans for
        /// Western text, and for Chinese Droid Sans Fallback (Debian's fonts-droid-fallback),
        /// which has no Latin letters. Without it Chinese comes out blank.
        /// </summary>
        private const string LatinFontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        private const string ChineseFontFile = "/usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf";

        static AsposeHelper()
        {
            GlobalFontSettings.FontResolver = new FileFontResolver();
        }

        public static void ToPdf(string sourcePath, string targetPath)
        {
            var lines = new List<string>();
            using (var stream = File.OpenRead(sourcePath))
            {
                foreach (var element in new XWPFDocument(stream).BodyElements)
                {
                    if (element is XWPFParagraph paragraph)
                    {
                        lines.Add(paragraph.ParagraphText ?? "");
                    }
                    else if (element is XWPFTable table)
                    {
                        lines.AddRange(table.Rows.Select(r => string.Join("  |  ", r.GetTableCells().Select(c => c.GetText()))));
                    }
                }
            }

            var options = new XPdfFontOptions(PdfFontEncoding.Unicode);
            var latin = new XFont("Latin", 10, XFontStyleEx.Regular, options);
            var chinese = new XFont("Chinese", 10, XFontStyleEx.Regular, options);
            XFont FontOf(char c) => c >= '\u2E80' ? chinese : latin;
            var lineHeight = latin.GetHeight() * 1.3;
            var pdf = new PdfDocument();
            var graphics = XGraphics.FromPdfPage(pdf.AddPage());
            var width = graphics.PageSize.Width - 2 * Margin;
            var y = Margin;

            // Writes one printed line, each stretch of characters in its font.
            void Write(string text)
            {
                if (y + lineHeight > graphics.PageSize.Height - Margin)
                {
                    graphics.Dispose();
                    graphics = XGraphics.FromPdfPage(pdf.AddPage());
                    y = Margin;
                }
                var x = Margin;
                for (int start = 0, end; start < text.Length; start = end)
                {
                    var font = FontOf(text[start]);
                    for (end = start + 1; end < text.Length && FontOf(text[end]) == font; end++)
                    {
                    }
                    var piece = text.Substring(start, end - start);
                    graphics.DrawString(piece, font, XBrushes.Black, new XPoint(x, y), XStringFormats.TopLeft);
                    x += graphics.MeasureString(piece, font).Width;
                }
                y += lineHeight;
            }

            foreach (var line in lines)
            {
                // Lines too wide are cut anywhere: Chinese has no spaces to break at.
                double lineWidth = 0;
                var lineStart = 0;
                for (int i = 0; i < line.Length; i++)
                {
                    var charWidth = graphics.MeasureString(line[i].ToString(), FontOf(line[i])).Width;
                    if (lineWidth + charWidth > width && i > lineStart)
                    {
                        Write(line.Substring(lineStart, i - lineStart));
                        lineStart = i;
                        lineWidth = 0;
                    }
                    lineWidth += charWidth;
                }
                Write(line.Substring(lineStart));
            }
            graphics.Dispose();
            pdf.Save(targetPath);
        }

        private class FileFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo(familyName);
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes(faceName == "Chinese" && File.Exists(ChineseFontFile) ? ChineseFontFile : LatinFontFile);
            }
        }
    }
}
