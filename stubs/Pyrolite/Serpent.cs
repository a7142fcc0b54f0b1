// Stand-in for Razorvine.Serpent: writes and reads serpent, the Python-literal text serializer that Pyro4 daemons accept by default (the strings, tuples and dicts the daemon is sent, and the literals it answers with).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Razorvine.Pyro
{
    static class Serpent
    {
        const string Header = "# serpent utf-8 python3.2\n";

        public static byte[] Dump(object value)
        {
            var sb = new StringBuilder(Header);
            Write(sb, value);
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("None"); break;
                case string s: WriteString(sb, s); break;
                case IDictionary dict:
                    sb.Append('{');
                    foreach (DictionaryEntry e in dict)
                    {
                        Write(sb, e.Key);
                        sb.Append(':');
                        Write(sb, e.Value);
                        sb.Append(',');
                    }
                    sb.Append('}');
                    break;
                case Array array:
                    sb.Append('(');
                    foreach (var item in array)
                    {
                        Write(sb, item);
                        sb.Append(',');
                    }
                    sb.Append(')');
                    break;
                default: throw new PyroException("cannot serialize an object of type " + v.GetType());
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('\'');
            foreach (char c in s)
            {
                if (c == '\\' || c == '\'') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append("\\n");
                else if (c == '\r') sb.Append("\\r");
                else if (c == '\t') sb.Append("\\t");
                else if (c < 32 || c == 127) sb.Append("\\x").Append(((int)c).ToString("x2"));
                else sb.Append(c);
            }
            sb.Append('\'');
        }

        public static object Load(byte[] data)
        {
            var p = new Parser { Text = Encoding.UTF8.GetString(data) };
            return p.ParseDocument();
        }

        class Parser
        {
            public string Text;
            int pos;

            public object ParseDocument()
            {
                SkipSpace();
                while (pos < Text.Length && Text[pos] == '#')
                {
                    while (pos < Text.Length && Text[pos] != '\n') pos++;
                    SkipSpace();
                }
                object v = Value();
                SkipSpace();
                if (pos != Text.Length)
                    throw Error("unexpected text after the value");
                return v;
            }

            void SkipSpace() { while (pos < Text.Length && char.IsWhiteSpace(Text[pos])) pos++; }

            char Peek() { SkipSpace(); return pos < Text.Length ? Text[pos] : '\0'; }

            void Expect(char c) { if (Peek() != c) throw Error("expected '" + c + "'"); pos++; }

            PyroException Error(string what) => new PyroException("serpent: " + what + " at position " + pos);

            object Value()
            {
                char c = Peek();
                if (c == '\'' || c == '"') return String();
                if (c == '(') return Items(')').ToArray();
                if (c == '[') return new List<object>(Items(']'));
                if (c == '{') return Dict();
                if (c == '-' || c == '+' || char.IsDigit(c) || c == '.') return Number();
                foreach (var (word, value) in new (string, object)[] { ("None", null), ("True", true), ("False", false) })
                    if (string.CompareOrdinal(Text, pos, word, 0, word.Length) == 0)
                    {
                        pos += word.Length;
                        return value;
                    }
                throw Error("unexpected character '" + c + "'");
            }

            List<object> Items(char close)
            {
                pos++;
                var items = new List<object>();
                while (Peek() != close)
                {
                    items.Add(Value());
                    if (Peek() == ',') pos++;
                    else if (Peek() != close) throw Error("expected ',' or '" + close + "'");
                }
                pos++;
                return items;
            }

            object Dict()
            {
                pos++;
                var dict = new Dictionary<object, object>();
                while (Peek() != '}')
                {
                    object key = Value();
                    Expect(':');
                    dict[key] = Value();
                    if (Peek() == ',') pos++;
                    else if (Peek() != '}') throw Error("expected ',' or '}'");
                }
                pos++;
                return dict;
            }

            object Number()
            {
                int start = pos;
                if (Text[pos] == '-' || Text[pos] == '+') pos++;
                while (pos < Text.Length && (char.IsLetterOrDigit(Text[pos]) || Text[pos] == '.' ||
                       ((Text[pos] == '-' || Text[pos] == '+') && (Text[pos - 1] == 'e' || Text[pos - 1] == 'E'))))
                    pos++;
                string s = Text.Substring(start, pos - start);
                var inv = CultureInfo.InvariantCulture;
                if (int.TryParse(s, NumberStyles.AllowLeadingSign, inv, out int i)) return i;
                if (long.TryParse(s, NumberStyles.AllowLeadingSign, inv, out long l)) return l;
                if (double.TryParse(s, NumberStyles.Float, inv, out double d)) return d;
                throw Error("invalid number '" + s + "'");
            }

            string String()
            {
                char quote = Text[pos++];
                var sb = new StringBuilder();
                while (true)
                {
                    if (pos >= Text.Length) throw Error("unterminated string");
                    char c = Text[pos++];
                    if (c == quote) return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    char e = Text[pos++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'a': sb.Append('\a'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'v': sb.Append('\v'); break;
                        case '0': sb.Append('\0'); break;
                        case 'x': sb.Append(Hex(2)); break;
                        case 'u': sb.Append(Hex(4)); break;
                        case 'U': sb.Append(Hex(8)); break;
                        case '\n': break;
                        default: sb.Append(e); break;
                    }
                }
            }

            string Hex(int digits)
            {
                int code = int.Parse(Text.Substring(pos, digits), NumberStyles.HexNumber);
                pos += digits;
                return char.ConvertFromUtf32(code);
            }
        }
    }
}
