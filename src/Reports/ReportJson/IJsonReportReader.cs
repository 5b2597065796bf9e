/*
 * Reads report data by key. ReadBatch returns an IEnumerable and ReadList a List, and both default
 * the type and rows property names to "Type" and "Rows".
 */
using System.Collections.Generic;

namespace Briraria.Delo.Srch.Reports.ReportJson
{
    public interface IJsonReportReader
    {
        IEnumerable<T> ReadBatch<T>(string key, string typePropertyName = "Type", string rowsPropertyName = "Rows");
        List<T> ReadList<T>(string key, string typePropertyName = "Type", string rowsPropertyName = "Rows");
        T GetValue<T>(string Key, string dataType);
    }
}
