// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader (LumenWorks CSV reader): a CSV reader with quotes,
// doubled quotes, separators and line breaks inside quotes, and an optional header record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private readonly TextReader Reader;
        private string[] Headers;
        private List<string> Record;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            Reader = reader;
            if (hasHeaders)
            {
                Headers = (ReadRecord() ?? new List<string>()).ToArray();
            }
        }

        public string[] GetFieldHeaders()
        {
            return Headers ?? new string[0];
        }

        public bool ReadNextRecord()
        {
            Record = ReadRecord();
            return Record != null;
        }

        public int FieldCount => Headers != null ? Headers.Length : (Record == null ? 0 : Record.Count);

        public string this[int field]
        {
            get
            {
                if (Record == null || field < 0 || field >= Record.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(field));
                }
                return Record[field];
            }
        }

        private List<string> ReadRecord()
        {
            while (Reader.Peek() == '\r' || Reader.Peek() == '\n')
            {
                Reader.Read();
            }
            if (Reader.Peek() < 0)
            {
                return null;
            }
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            while (true)
            {
                int c = Reader.Read();
                if (quoted)
                {
                    if (c < 0) break;
                    if (c != '"') field.Append((char)c);
                    else if (Reader.Peek() == '"') field.Append((char)Reader.Read());
                    else quoted = false;
                }
                else if (c == '"' && field.Length == 0) quoted = true;
                else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
                else if (c < 0 || c == '\n' || c == '\r')
                {
                    if (c == '\r' && Reader.Peek() == '\n') Reader.Read();
                    break;
                }
                else field.Append((char)c);
            }
            fields.Add(field.ToString());
            return fields;
        }

        public void Dispose()
        {
            Reader.Dispose();
        }
    }
}
