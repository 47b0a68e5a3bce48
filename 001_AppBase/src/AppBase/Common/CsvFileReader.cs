/*
 * Parses CSV text with the LumenWorks reader into an in-memory table and serves typed cell
 * lookups. With headers, each record becomes a dictionary keyed by header name in TableDic.
 * Without headers, each record becomes a list of fields in TableList, and an instance fills only
 * one of the two. Index-based getters read TableList and header-based getters read TableDic, so
 * callers must use the getter family that matches the hasHeaders flag. Parse errors are logged
 * rather than thrown, and lookups outside the table return empty text or zero, while CsvFileReader
 * supplies a file's text to the same constructor.
 */
namespace AppBase.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class CsvReader
    {
        /// <summary>
        /// Counts the rows of whichever table the header mode filled.
        /// </summary>
        public int RecordNumber
        {
            get { return HasHeaders ? TableDic.Count : TableList.Count; }
        }

        private bool HasHeaders;
        private List<List<string>> TableList = new List<List<string>>();
        private List<Dictionary<string, string>> TableDic = new List<Dictionary<string, string>>();

        public CsvReader(string fileContent, bool hasHeaders = false)
        {
            try
            {
                HasHeaders = hasHeaders;

                // Null or empty content leaves both tables empty, so RecordNumber is 0 and every
                // getter returns its empty default.
                if (String.IsNullOrEmpty(fileContent))
                {
                    return;
                }

                StringReader reader = new StringReader(fileContent);
                LumenWorks.Framework.IO.Csv.CsvReader parser = new LumenWorks.Framework.IO.Csv.CsvReader(reader, HasHeaders);

                if (HasHeaders)
                {
                    var headers = parser.GetFieldHeaders();
                    while (parser.ReadNextRecord())
                    {
                        try
                        {
                            // A failure while building one record is logged and drops only that
                            // record; parsing carries on with the next.
                            Dictionary<string, string> dict = new Dictionary<string, string>();
                            for (int i = 0; i < parser.FieldCount; i++)
                            {
                                // If two columns share a header name, the later column's value
                                // overwrites the earlier one.
                                dict[headers[i]] = parser[i];
                            }
                            TableDic.Add(dict);
                        }
                        catch (Exception error)
                        {
                            Base.GLogger.Exception(error.ToString());
                        }
                    }
                }
                else
                {
                    while (true)
                    {
                        // ReadNextRecord is wrapped on its own so a malformed record is logged and
                        // the loop moves on to the next read instead of ending the whole parse.
                        bool read = false;
                        try
                        {
                            read = parser.ReadNextRecord();
                        }
                        catch (Exception error)
                        {
                            Base.GLogger.Exception(error.ToString());
                            continue;
                        }

                        if (!read)
                        {
                            break;
                        }
                        List<string> line = new List<string>();
                        for (int i = 0; i < parser.FieldCount; i++)
                        {
                            line.Add(parser[i]);
                        }
                        TableList.Add(line);
                    }
                }
            }
            catch (Exception error)
            {
                // A failure outside the per-record handlers is logged and keeps whatever rows were
                // already stored.
                Base.GLogger.Exception("csv解析异常\n" + error.ToString());
            }
        }

        // index 检查
        public string GetString(int row, int column)
        {
            // Reads only TableList, so a reader built with headers returns empty for every cell
            // here; a row or column out of range also gives empty.
            if (row < 0 || row >= TableList.Count)
            {
                return string.Empty;
            }

            var line = TableList[row];
            if (column < 0 || column >= line.Count)
            {
                return string.Empty;
            }

            return line[column];
        }

        public float GetFloat(int row, int column)
        {
            string result = GetString(row, column);
            // A missing cell and unparsable text both give 0, so a real 0 can't be told apart from
            // a bad cell; "3.5" gives 3.5, "abc" gives 0.
            if (string.IsNullOrEmpty(result))
            {
                return 0;
            }

            float num = 0;
            if (float.TryParse(result, out num))
            {
                return num;
            }
            return 0;
        }
        public T GetData<T>(int row, int column)
        {
            // A missing cell arrives as the empty string; converting that to a numeric T throws,
            // is logged and yields default(T), while T = string returns the text unchanged.
            string result = GetString(row, column);
            try
            {
                return (T)Convert.ChangeType(result, typeof(T));
            }
            catch (Exception error)
            {
                Base.GLogger.Exception(error.ToString());
                return default(T);
            }
        }

        // header 数据
        public int GetInt(int line, string header)
        {
            // Unlike GetFloat, non-integer text is logged with its row and header before returning
            // 0; "2.5" fails int.TryParse and so gives 0.
            string result = GetString(line, header);
            if (string.IsNullOrEmpty(result))
            {
                return 0;
            }

            int num = 0;
            if (int.TryParse(result, out num))
            {
                return num;
            }

            Base.GLogger.Error("表格解析报错： 行: {0} 列: {1}", line, header);
            return 0;
        }

        public bool GetBool(int line, string header)
        {
            string result = GetString(line, header);
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }

            // Only "0" and "false" in any letter case count as false; any other non-empty text,
            // such as "no" or "2", is true.
            return result == "0" || result.ToLower() == "false" ? false : true;
        }

        public string GetString(int line, string header)
        {
            string value;
            // The header lookup uses the dictionary's default comparer, so it is case-sensitive;
            // an unknown header returns empty just like a bad row.
            if (line < 0 || line >= TableDic.Count || !TableDic[line].TryGetValue(header, out value))
            {
                return string.Empty;
            }
            return value;
        }
    }

    public class CsvFileReader : CsvReader
    {
        /// <summary>
        /// The base constructor receives the file's text from Base.SafeFile.ReadAllText, so the
        /// empty-content and logging rules above apply to it.
        /// </summary>
        public CsvFileReader(string filePath, bool hasHeaders) : base(Base.SafeFile.ReadAllText(filePath), hasHeaders)
        {

        }
    }

}
