using System.Collections.Generic;

namespace Briraria.Delo.Srch.Reports.ReportJson
{
    public interface IJsonReportWriter
    {
        /// <summary>
        /// Метод для одного объекта, соответствующего простому параметру
        /// </summary>
        /// <typeparam name="T">Тип параметра, например, string или int</typeparam>
        /// <param name="input">Параметр</param>
        /// <param name="typeName">Наименование типа, соответствующего данному параметру</param>
        /// <param name="typePropertyName">Название свойтсва типа у параметра</param>
        void WriteBatchToJson<T>(IEnumerable<T> input, string typeName, string typePropertyName = "Type", string rowsPropertyName = "Rows") where T : class;
        void WriteBatchToJson<T>(IEnumerable<T> input, string typeName) where T : class;


        /// <summary>
        /// Метод для одного объекта или списка объектов, соответствующих сложному параметру
        /// </summary>
        /// <typeparam name="T">Тип параметра, например, person</typeparam>
        /// <param name="input">Параметр</param>
        /// <param name="typeName">Наименование типа, соответствующего данному параметру</param>
        /// <param name="typePropertyName">Название свойтсва типа у параметра</param>
        /// <param name="rowsPropertyName">Название свойства данных у параметра</param>
        void WriteParamsToJson<T>(T input, string typeName, string typePropertyName = "Type", string rowsPropertyName = "Rows") where T : class;
        void WriteParamsToJson<T>(T input, string typeName) where T : class;
        void WriteList<T>(string key, List<T> list, string typePropertyName = "Type", string rowsPropertyName = "Rows") where T : class;
    }
}
