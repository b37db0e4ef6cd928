// Stand-in for the xBIM toolkit: a plain reader of IFC files in STEP physical file text (ISO 10303-21).
// It keeps each "#n=ENTITY(...);" instance as its type name and a tree of attribute values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Xbim.XbimExtensions
{
    /// <summary>A reference to another instance, "#n".</summary>
    public struct StepRef
    {
        public int Label;
        public StepRef(int label) { Label = label; }
    }

    /// <summary>An enumeration value such as ".MILLI.".</summary>
    public class StepEnum
    {
        public string Value;
        public StepEnum(string value) { Value = value; }
    }

    public class StepEntity
    {
        public int Label;
        public string Type;
        public List<object> Args;
    }

    /// <summary>Parses the DATA section of a STEP file into entities indexed by label.</summary>
    public class StepFile
    {
        public readonly Dictionary<int, StepEntity> Entities = new Dictionary<int, StepEntity>();

        public static StepFile Load(string path)
        {
            StepFile file = new StepFile();
            string text = File.ReadAllText(path);
            int data = text.IndexOf("DATA;", StringComparison.Ordinal);
            if (data < 0)
                throw new InvalidDataException("Not a STEP file: " + path);
            int pos = data + 5;
            while (true)
            {
                int hash = text.IndexOf('#', pos);
                int end = text.IndexOf("ENDSEC;", pos, StringComparison.Ordinal);
                if (hash < 0 || (end >= 0 && end < hash))
                    break;
                pos = hash + 1;
                int eq = text.IndexOf('=', pos);
                StepEntity entity = new StepEntity();
                entity.Label = int.Parse(text.Substring(pos, eq - pos).Trim(), CultureInfo.InvariantCulture);
                pos = eq + 1;
                int open = text.IndexOf('(', pos);
                entity.Type = text.Substring(pos, open - pos).Trim().ToUpperInvariant();
                pos = open;
                entity.Args = (List<object>)ParseValue(text, ref pos);
                pos = text.IndexOf(';', pos) + 1;
                file.Entities[entity.Label] = entity;
            }
            return file;
        }

        private static void SkipSpaces(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        private static object ParseValue(string text, ref int pos)
        {
            SkipSpaces(text, ref pos);
            char c = text[pos];
            if (c == '(')
            {
                List<object> list = new List<object>();
                pos++;
                SkipSpaces(text, ref pos);
                if (text[pos] == ')') { pos++; return list; }
                while (true)
                {
                    list.Add(ParseValue(text, ref pos));
                    SkipSpaces(text, ref pos);
                    if (text[pos++] == ')')
                        return list;
                }
            }
            if (c == '\'')
            {
                StringBuilder sb = new StringBuilder();
                pos++;
                while (true)
                {
                    if (text[pos] == '\'')
                    {
                        if (pos + 1 < text.Length && text[pos + 1] == '\'') { sb.Append('\''); pos += 2; continue; }
                        pos++;
                        return sb.ToString();
                    }
                    sb.Append(text[pos++]);
                }
            }
            int start = pos;
            if (c == '#')
            {
                pos++;
                while (char.IsDigit(text[pos])) pos++;
                return new StepRef(int.Parse(text.Substring(start + 1, pos - start - 1), CultureInfo.InvariantCulture));
            }
            if (c == '.')
            {
                int close = text.IndexOf('.', pos + 1);
                if (close > pos + 1 && char.IsLetter(text[pos + 1]))
                {
                    pos = close + 1;
                    return new StepEnum(text.Substring(start + 1, close - start - 1));
                }
            }
            if (c == '$' || c == '*') { pos++; return null; }
            if (char.IsLetter(c))
            {
                // A typed value such as IFCLABEL('x'): the type is dropped, the value kept.
                while (char.IsLetterOrDigit(text[pos]) || text[pos] == '_') pos++;
                List<object> inner = (List<object>)ParseValue(text, ref pos);
                return inner.Count > 0 ? inner[0] : null;
            }
            while (pos < text.Length && "0123456789+-.Ee".IndexOf(text[pos]) >= 0) pos++;
            return double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
        }

        public StepEntity Get(object value)
        {
            StepEntity entity = null;
            if (value is StepRef)
                Entities.TryGetValue(((StepRef)value).Label, out entity);
            return entity;
        }
    }
}
