/*
 * Reads a line-delimited JSON report file in which each line is one object tagged by a type
 * property, the shape JsonReportWriter appends. Every call reopens the file and scans lines from
 * the top, matching a line when its tag property is a string equal to the requested key. GetValue
 * and ReadList return data from the first matching line only, while ReadBatch lazily yields rows
 * from every matching line. A line that is not valid JSON makes the scan throw.
 */
namespace Briraria.Delo.Srch.Reports.ReportJson
{
    public class JsonReportReader : IJsonReportReader
    {
        private readonly string _filePath;

        public JsonReportReader(string filePath)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        /// <summary>
        /// Despite the parameter names, dataType is the property to look up and key is the value it
        /// must equal: GetValue&lt;Foo&gt;("Params", "Type") matches {"Type":"Params","Data":{...}}
        /// and deserializes Data as Foo. It returns default when no line matches.
        /// </summary>
        public T? GetValue<T>(string key, string dataType)
        {
            using var fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read);
            using var sr = new StreamReader(fs);

            string? line;

            while ((line = sr.ReadLine()) != null)
            {
                var json = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(line);

                if (json.TryGetProperty(dataType, out var typeProp) &&
                    typeProp.GetString() == key &&
                    json.TryGetProperty("Data", out var dataProp))
                {
                    return System.Text.Json.JsonSerializer.Deserialize<T>(dataProp.GetRawText());
                }
            }

            return default;
        }

        /// <summary>
        /// This is an iterator method, so the file is not opened until enumeration starts and stays
        /// open until enumeration ends or is disposed. It does not stop at the first match, so rows
        /// from all lines tagged with key come out in file order.
        /// </summary>
        public IEnumerable<T?> ReadBatch<T>(string key, string typePropertyName = "Type", string rowsPropertyName = "Rows")
        {
            using var fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read);
            using var sr = new StreamReader(fs);

            string? line;

            while ((line = sr.ReadLine()) != null)
            {
                // The yields run inside this using, so the document stays alive while its rows are
                // deserialized and is disposed before the next line is parsed.
                using var json = System.Text.Json.JsonDocument.Parse(line);
                var root = json.RootElement;

                if (root.TryGetProperty(typePropertyName, out var keyProp) &&
                    keyProp.GetString() == key &&
                    root.TryGetProperty(rowsPropertyName, out var dataArray))
                {
                    foreach (var file in dataArray.EnumerateArray())
                    {
                        yield return System.Text.Json.JsonSerializer
                            .Deserialize<T>(file.GetRawText());
                    }
                }
            }
        }


        /// <summary>
        /// A missing key gives an empty list rather than null.
        /// </summary>
        public List<T> ReadList<T>(string key, string typePropertyName = "Type", string rowsPropertyName = "Rows")
        {
            using var fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read);
            using var sr = new StreamReader(fs);

            string? line;

            while ((line = sr.ReadLine()) != null)
            {
                using var json = System.Text.Json.JsonDocument.Parse(line);
                var root = json.RootElement;

                if (root.TryGetProperty(typePropertyName, out var keyProp) &&
                    keyProp.GetString() == key &&
                    root.TryGetProperty(rowsPropertyName, out var dataArray))
                {
                    return System.Text.Json.JsonSerializer
                        .Deserialize<List<T>>(dataArray.GetRawText())!;
                }
            }

            return new List<T>();
        }
    }
}
