/*
 * Holds the state of a search result page as plain settable properties for passing in serialized
 * form; nothing here computes, validates or cross-checks the values.
 */
using System.Collections.Generic;

namespace Briraria.Delo.Srch
{
    /// <summary>
    /// Параметры результата поиска для передачи в сериализованном виде
    /// </summary>
    public class SrchResultParams
    {
        public long IsnView { get; set; }

        public string SortKey { get; set; }

        public string OrderBy { get; set; }

        public int AutoRefresh { get; set; }

        public int AutoSaveSort { get; set; }

        public Dictionary<string, string> Criteria { get; set; }

        /// <summary>
        /// The paging values are stored independently, and no code here keeps StartRowIndex within
        /// TotalRecords or ties it to RecordsPerPage.
        /// </summary>
        public int StartRowIndex { get; set; }

        public int RecordsPerPage { get; set; }

        public int TotalRecords { get; set; }

        public int InaccessibleCount { get; set; }

        public string MarkedValue { get; set; }

        public string CurrentRowID { get; set; }

        public int CurrentRowNumInPage { get; set; }
    }
}
