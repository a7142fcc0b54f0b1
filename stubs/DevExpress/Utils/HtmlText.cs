// Stand-in for DevExpress WinForms controls: the small HTML-like markup of labels and tool tips.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;

namespace DevExpress.Utils
{
    /// <summary>Reads &lt;b&gt;, &lt;i&gt;, &lt;u&gt;, &lt;br&gt;, &lt;color=..&gt; and &lt;href=..&gt; tags; other tags are dropped.</summary>
    public static class HtmlText
    {
        static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z]+)\s*(?:=\s*([^>]*))?>");

        public class Run
        {
            public string Text;
            public FontStyle Style;
            public Color Color;
            public string Link;
            public bool LineBreak;
        }

        public static string Strip(string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? "";
            var sb = new System.Text.StringBuilder();
            foreach (Run r in Parse(text)) sb.Append(r.LineBreak ? "\n" : r.Text);
            return sb.ToString();
        }

        public static List<Run> Parse(string text)
        {
            var runs = new List<Run>();
            var style = FontStyle.Regular;
            var colors = new Stack<Color>();
            string link = null;
            int pos = 0;
            void Emit(string s)
            {
                s = s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
                string[] lines = s.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0) runs.Add(new Run { LineBreak = true });
                    if (lines[i].Length > 0)
                        runs.Add(new Run { Text = lines[i], Style = style, Color = colors.Count > 0 ? colors.Peek() : Color.Empty, Link = link });
                }
            }
            foreach (Match m in Tag.Matches(text))
            {
                Emit(text.Substring(pos, m.Index - pos));
                pos = m.Index + m.Length;
                bool close = m.Groups[1].Length > 0;
                string name = m.Groups[2].Value.ToLowerInvariant();
                string arg = m.Groups[3].Value.Trim().Trim('"', '\'');
                FontStyle flag = name == "b" ? FontStyle.Bold : name == "i" ? FontStyle.Italic : name == "u" ? FontStyle.Underline : name == "s" ? FontStyle.Strikeout : FontStyle.Regular;
                if (name == "br") runs.Add(new Run { LineBreak = true });
                else if (flag != FontStyle.Regular) style = close ? style & ~flag : style | flag;
                else if (name == "color") { if (close) { if (colors.Count > 0) colors.Pop(); } else colors.Push(ParseColor(arg)); }
                else if (name == "href" || name == "a") link = close ? null : arg;
            }
            Emit(text.Substring(pos));
            return runs;
        }

        static Color ParseColor(string s)
        {
            try
            {
                if (s.StartsWith("#")) return ColorTranslator.FromHtml(s);
                string[] parts = s.Split(',');
                if (parts.Length >= 3) return Color.FromArgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
                return Color.FromName(s);
            }
            catch (Exception) { return Color.Empty; }
        }
    }
}
