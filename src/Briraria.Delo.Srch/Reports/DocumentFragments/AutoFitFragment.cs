namespace Briraria.Delo.Srch.Reports.DocumentFragments
{
    public class AutoFitFragment
    {
        /// <summary>
        /// Начальный индекс строки для автоподбора.
        /// </summary>
        public int StartRowIndex { get; set; } = -1;

        /// <summary>
        /// Конечный индекс строки для автоподбора.
        /// </summary>
        public int EndRowIndex { get; set; } = -1;

        /// <summary>
        /// Начальный индекс колонки для автоподбора.
        /// </summary>
        public int StartColIndex { get; set; } = -1;

        /// <summary>
        /// Конечный индекс колонки для автоподбора.
        /// </summary>
        public int EndColIndex { get; set; } = -1;
    }
}
