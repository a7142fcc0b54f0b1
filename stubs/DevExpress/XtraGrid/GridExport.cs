// Stand-in for DevExpress WinForms controls: grid export to CSV, to an Office Open XML workbook and to a plain PDF table.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;

namespace DevExpress.XtraGrid
{
    static class GridExport
    {
        internal static void Csv(string path, (List<string> header, List<List<string>> rows) table)
        {
            string Field(string s) => s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
            var lines = new[] { table.header }.Concat(table.rows).Select(r => string.Join(",", r.Select(Field)));
            File.WriteAllLines(path, lines, Encoding.UTF8);
        }

        /// <summary>One worksheet of inline strings (numbers as numbers), header row first.</summary>
        internal static void Xlsx(string path, (List<string> header, List<List<string>> rows) table)
        {
            string Col(int i) => i < 26 ? ((char)('A' + i)).ToString() : Col(i / 26 - 1) + (char)('A' + i % 26);
            var sheet = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            int r = 1;
            foreach (var row in new[] { table.header }.Concat(table.rows))
            {
                sheet.Append("<row r=\"").Append(r).Append("\">");
                for (int c = 0; c < row.Count; c++)
                {
                    string cell = Col(c) + r;
                    if (r > 1 && double.TryParse(row[c], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
                        sheet.Append("<c r=\"").Append(cell).Append("\"><v>").Append(row[c]).Append("</v></c>");
                    else
                        sheet.Append("<c r=\"").Append(cell).Append("\" t=\"inlineStr\"><is><t>").Append(SecurityElement.Escape(row[c])).Append("</t></is></c>");
                }
                sheet.Append("</row>");
                r++;
            }
            sheet.Append("</sheetData></worksheet>");
            var parts = new Dictionary<string, string>
            {
                ["[Content_Types].xml"] = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
                ["_rels/.rels"] = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
                ["xl/workbook.xml"] = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
                ["xl/_rels/workbook.xml.rels"] = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
                ["xl/worksheets/sheet1.xml"] = sheet.ToString(),
            };
            string dir = Path.Combine(Path.GetTempPath(), "xlsx" + Guid.NewGuid().ToString("N"));
            try
            {
                foreach (var part in parts)
                {
                    string file = Path.Combine(dir, part.Key.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, part.Value, new UTF8Encoding(false));
                }
                if (File.Exists(path)) File.Delete(path);
                ZipFile.CreateFromDirectory(dir, path);
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>The table as monospaced text lines on A4 pages (Courier, 8 pt).</summary>
        internal static void Pdf(string path, (List<string> header, List<List<string>> rows) table)
        {
            var all = new[] { table.header }.Concat(table.rows).ToList();
            int cols = all.Max(r => r.Count);
            var widths = Enumerable.Range(0, cols).Select(c => Math.Min(40, all.Max(r => c < r.Count ? r[c].Length : 0))).ToList();
            string Line(List<string> r) => string.Join("  ", Enumerable.Range(0, cols).Select(c =>
            {
                string s = c < r.Count ? r[c] : "";
                return (s.Length > widths[c] ? s.Substring(0, widths[c]) : s).PadRight(widths[c]);
            }));
            var lines = all.Select(Line).ToList();
            lines.Insert(1, new string('-', lines[0].Length));
            const int perPage = 90;
            var pages = Enumerable.Range(0, (lines.Count + perPage - 1) / perPage).Select(p => lines.Skip(p * perPage).Take(perPage).ToList()).ToList();
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>" };
            var kids = new List<int>();
            foreach (var page in pages)
            {
                var text = new StringBuilder("BT /F1 8 Tf 9 TL 20 820 Td\n");
                foreach (string l in page)
                    text.Append('(').Append(new string(l.Select(ch => ch < 128 ? ch : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                text.Append("ET");
                objects.Add("<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count);
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids.Select(k => k + " 0 R")) + "] /Count " + kids.Count + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }
    }
}
