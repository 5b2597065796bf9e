using Briraria.Delo96.Api.Entities;
using System.Collections.Generic;

namespace Briraria.Delo.Srch
{
    /// <summary>
    /// Хранимые параметры Srch Processor для вызова через конвеер. 
    /// По своему принципу - высоко-ориентированный класс 
    /// и не должен зависить от протоклола - в данном случае от Request. 
    /// Класс не завязан от http - его можно использовать в AMQP например. 
    /// </summary>
    public class SrchReqParams : ISrchParams
    {
        /// <summary>
        /// Вид просмотра, который соответсвтует страничке
        /// </summary>
        public string SRCH_KIND_NAME { get; set; }

        /// <summary>
        /// Отбор документов, котоый был задан на вебе и его ид сохранен в SRCH_REQUEST
        /// </summary>
        public int? ISN_REQUEST { get; set; }

        /// <summary>
        /// Исн - предопределенного отображения результата отбора SrchView
        /// </summary>
        public int? ISN_VIEW { get; set; }

        /// <summary>
        /// Сортировка устанавливаемая из веба
        /// </summary>
        public string SortOrder { get; set; }

        public int? PageSize { get; set; }
        /// <summary>
        /// Текущая страница
        /// </summary>
        public int? PageNum { get; set; }

        public string Result { get; set; }


        public Dictionary<string, string> Criteries { get; set; }

        public Dictionary<string, string> Decor { get; set; }

        /// <summary>
        /// Set when used ISN_REQUEST and SrchRequest is loaded
        /// </summary>
        public SRCH_REQUEST_Entity SrchRequest { get; set; }

        public string MarkedValue { get; set; }

        public string CurrentRowID { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public Dictionary<string, string> Params { get; set; }

        public string Param(string key)
        {
            if (Params == null) return null;
            if (Params.TryGetValue(key, out var value))
            {
                return value;
            }
            return null;
        }

        public long? ParamLong(string key)
        {
            var strValue = Param(key);
            if (string.IsNullOrEmpty(strValue)) return null;
            if (long.TryParse(strValue, out var value))
            {
                return value;
            }

            return null;
        }
    }
}
