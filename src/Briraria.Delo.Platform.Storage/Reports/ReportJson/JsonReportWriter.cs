/*
 * Appends report sections to a line-delimited JSON file, one compact object per call, each holding
 * a type tag and a payload. Every public method builds a small wrapper and hands a serializing
 * callback to WriteToFile. WriteToFile opens the file, writes one line and closes it, so calls may
 * come in any order and each adds a line after the earlier ones. Overloads taking property names
 * mirror ReadBatch and ReadList, and the fixed Type/Data overload mirrors GetValue called with
 * dataType "Type".
 */
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Unicode;

namespace Briraria.Delo.Srch.Reports.ReportJson
{
    public class JsonReportWriter : IJsonReportWriter
    {
        private readonly string _filePath;
        private readonly System.Text.Json.JsonSerializerOptions _jsonOptions;

        public JsonReportWriter(string filePath)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));

            _jsonOptions = new System.Text.Json.JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                WriteIndented = false
            };
        }

        /// <summary>
        /// Create is chosen when the file is missing and Append otherwise, so existing content is
        /// never truncated.
        /// </summary>
        private FileMode GetFileMode()
        {
            return !File.Exists(_filePath) ? FileMode.Create : FileMode.Append;
        }

        private void WriteToFile(Action<StreamWriter> writeAction)
        {
            var fileMode = GetFileMode();

            using var fs = new FileStream(_filePath, fileMode, FileAccess.Write);
            // The writer is declared after the stream, so it is disposed first and flushes its
            // buffer into the file before the stream closes.
            using var sw = new StreamWriter(fs);

            writeAction(sw);
        }

        public void WriteBatchToJson<T>(IEnumerable<T> input, string typeName, string typePropertyName = "Type", string rowsPropertyName = "Rows") where T : class
        {
            WriteToFile(sw =>
            {
                // The dictionary lets the property names come from parameters. Its values are
                // typed object, so input is serialized by its runtime type.
                var data = new Dictionary<string, object>
                {
                    [typePropertyName] = typeName,
                    [rowsPropertyName] = input,
                };

                var json = System.Text.Json.JsonSerializer.Serialize(data, _jsonOptions);
                sw.WriteLine(json);
            });
        }

        public void WriteParamsToJson<T>(T input, string typeName, string  typePropertyName = "Type", string rowsPropertyName = "Rows") where T : class
        {
            WriteToFile(sw =>
            {
                var data = new Dictionary<string, object>
                {
                    [typePropertyName] = typeName,
                    [rowsPropertyName] = input,
                };

                var json = System.Text.Json.JsonSerializer.Serialize(data, _jsonOptions);
                sw.WriteLine(json);
            });
        }

        public void WriteParamsToJson<T>(T input, string typeName) where T : class
        {
            WriteToFile(sw =>
            {
                // With no naming policy set, the anonymous type's properties serialize as "Type"
                // and "Data" exactly.
                var data = new
                {
                    Type =typeName,
                    Data = input
                };

                var json = System.Text.Json.JsonSerializer.Serialize(data, _jsonOptions);
                sw.WriteLine(json);
            });
        }

        public void WriteBatchToJson<T>(IEnumerable<T> input, string typeName) where T : class
        {
            WriteToFile(sw =>
            {
                var data = new
                {
                    Type = typeName,
                    Rows = input
                };

                var json = System.Text.Json.JsonSerializer.Serialize(data, _jsonOptions);
                sw.WriteLine(json);
            });
        }

        /// <summary>
        /// This writes the same layout as the dictionary form of WriteBatchToJson, with the tag
        /// value named key to mirror ReadList.
        /// </summary>
        public void WriteList<T>(string key, List<T> list, string typePropertyName = "Type", string rowsPropertyName = "Rows") where T : class
        {
            WriteToFile(sw =>
            {
                var data = new Dictionary<string, object>
                {
                    [typePropertyName] = key,
                    [rowsPropertyName] = list,
                };

                var json = System.Text.Json.JsonSerializer.Serialize(data, _jsonOptions);
                sw.WriteLine(json);
            });
        }
    }
}
