/*
 * Holds one result page: request parameters, view, search arguments, marked row ids and the loaded
 * rows. FillReqParams copies page, size, sort and marks from the request. ReadAllIDs searches with
 * paging cleared to collect every key and recalculate the marks. ReadPageRows fetches the page
 * through the replaceable GetRows delegate, applying AdditionalSortService and an optional
 * in-memory AppSort. SrchResultParams serialises the paging and view state to JSON, and PageRowsPK
 * rebuilds page refs from keys kept in MarkedIds.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Briraria.Delo.Common;
using Briraria.Delo.Srch.AdditionalSort;
using Briraria.Delo.Utils;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch
{
    /// <summary>
    /// Результат поиска для текущей страницы
    /// </summary>
    public class SrchResult
    {
        /// <summary>
        /// Assigned by FillReqParams, even when the argument is null.
        /// </summary>
        public SrchReqParams SrchReqParams { get; set; }

        /// <summary>
        /// Результат для отображения в заголовке страниц и текущий 
        /// </summary>
        public SRCH_VIEW_Entity CurrentView { get; protected set; }

        [Obsolete]
        public string SSort { get; set; }

        public SearchArguments Args { get; private set; } = new SearchArguments();
        /// <summary>
        /// Starts as an empty data scope.
        /// </summary>
        public DataScope PageScope = new DataScope (new IDataSource[0]);
        /// <summary>
        /// Empty by default. When non-empty and AppSort is set, ReadPageRows loads full entities
        /// and sorts them in memory.
        /// </summary>
        protected string OrderByAdd = "";

        //Номер страницы изменен на другой
        public int PageNum { get; set; }

        //размер страницы запрошен на другой из вебки
        public int PageSizeRequest { get; set; }

        /// <summary>
        /// The default search returns full entities, or only refs when isRefResult is true. Assign
        /// another delegate to change how rows are fetched.
        /// </summary>
        public Func<SearchArguments, bool, IEnumerable<object>> GetRows { get; set; } =
            (sa, isRefResult) =>
            {
                if (!isRefResult)
                    return EntityHelper.Search<EntityBase>(sa);

                return EntityHelper.SearchRef<EntityBaseRef>(sa);
            };

        // для сортировки в оперативке
        public Func<List<EntityBase>, List<EntityBase>> AppSort;

        // Чтобы можно было переопределить конвертацию в ключ
        public Func<object, string> GetID;

        /// <summary>
        /// Starts empty so rendering code can enumerate it before any data is set.
        /// </summary>
        public object[] DataSourceRender { get; set; } = new object[0]; // для рендеринга
        public object[] DataSource { get; set; }

        public MarkedIds MarkedIds = new MarkedIds();

        public Action<TextWriter> RowsRender { get; set; }

        public virtual void FillReqParams(SrchReqParams srchReqParams)
        {
            SrchReqParams = srchReqParams;
            if (srchReqParams == null)
                return;
            SSort = srchReqParams.SortOrder;
            // A missing page number becomes 1. A missing size leaves PageSizeRequest as it was.
            PageNum = srchReqParams.PageNum == null ? 1 : srchReqParams.PageNum.Value;
            if (srchReqParams.PageSize != null)
                PageSizeRequest = srchReqParams.PageSize.Value;
            MarkedIds.MarkedValues = srchReqParams.MarkedValue;
        }

        public virtual void ReadAllIDs()
        {
            // Does nothing without a StoreKey. Paging arguments are cleared for the search and
            // restored afterwards, together with LoadMode. The first column of each row is read as
            // a long key.
            if (string.IsNullOrEmpty(MarkedIds.StoreKey))
                return;
            var curPks = new List<long>();
            var pageSize = Args.RecordsPerPage;
            var start = Args.StartRowIndex;
            Args.RecordsPerPage = 0; Args.StartRowIndex = 0;
            var mode = Args.LoadMode;
            WorkContext.Current.Head.Search(new TakeResult(
                (DbDataReader dbr, string[] names) =>
                {
                    while (dbr.Read())
                        curPks.Add(Convert.ToInt64(dbr.GetValue(0)));
                }),
            Args);
            var moved = MarkedIds.Recalc(curPks.ToArray());
            // A page is derived only when PageNum is below 1 and a page size exists. For example,
            // moved 45 and page size 20 give PageNum 1 + 2 = 3.
            if (moved > 0 && pageSize != 0 && PageNum < 1)
                PageNum = 1 + moved / pageSize;
            Args.RecordsPerPage = pageSize;
            Args.StartRowIndex = start;
            Args.LoadMode = mode;
        }

        public virtual bool IsRefResult { get; set; }

        public virtual IList<object> ReadPageRows()
        {
            // AppSort takes full entities, so rows are read as refs only when IsRefResult is set
            // and no in-memory sort applies.
            var appSort = (!string.IsNullOrEmpty(OrderByAdd) && AppSort != null);
            var refPks = (IsRefResult && !appSort);

            var sortSrv = new AdditionalSortService(this);
            sortSrv.PrepareSort();

            if (refPks)
            {
                // When the sort service disables data preparation, an empty list is used instead
                // of querying. Either way the list still passes through Sort.
                var lstRefs = sortSrv.IsEnabledPrepareData()
                    ? GetRows.Invoke(Args, refPks) as List<EntityBaseRef>
                    : new List<EntityBaseRef>();
                lstRefs = sortSrv.Sort(lstRefs);
                return lstRefs.Cast<object>().ToList();
            }
            else
            {
                var lstEntitys = sortSrv.IsEnabledPrepareData()
                    ? GetRows.Invoke(Args, refPks) as List<EntityBase>
                    : new List<EntityBase>();
                lstEntitys = sortSrv.Sort(lstEntitys);
                // The in-memory sort runs after the service's sort, so its order decides the final
                // result.
                if (appSort)
                    lstEntitys = AppSort(lstEntitys);
                return lstEntitys.Cast<object>().ToList();
            }
        }

        public virtual void PreloadPageData()
        {
        }

        public virtual string SrchResultParams()
        {
            // Requires CurrentView to be set; it reads the view's id and its refresh and
            // sort-saving flags.
            var @params =
                new SrchResultParams
                {
                    IsnView = CurrentView.ISN_VIEW,
                    SortKey = SSort,
                    OrderBy = Args.OrderBy,
                    AutoRefresh = CurrentView.AUTO_REFRESH,
                    AutoSaveSort = CurrentView.AUTO_SAVE_SORT,
                    Criteria = Args.Criteria,
                    StartRowIndex = Args.StartRowIndex,
                    RecordsPerPage = Args.RecordsPerPage,
                    TotalRecords = Args.TotalRecords,
                    InaccessibleCount = Args.InaccessibleCount,
                    MarkedValue = MarkedIds.MarkedValues,
                    CurrentRowID = MarkedIds.CurrentIds,
                    CurrentRowNumInPage = MarkedIds.CurrentPos
                };

            return JsonConverter.Serialize(@params);
        }

        /// <summary>
        /// Предоставление доступа к текущей странице списка PK (через представляющую их ссылку)
        /// без перечитывания этого списка из базы данных
        /// (для создания объекта сначала устанавливаем для просмотра и фильтра состояние,
        /// при котором получится список ссылок на все требуемые объекты, затем читаем этот список
        /// и помещаем на место строки SELECT-запроса)
        /// </summary>
        public virtual IEnumerable<T> PageRowsPK<T>(Func<long, T> refCreator)
        {
            // Yields indices from (PageNum−1)×size up to, but not including, PageNum×size,
            // stopping at the end of the list. For example, page 2 with size 20 gives indices 20
            // to 39. A size of 0 yields nothing.
            var lst = MarkedIds.PrevPKs;
            for (int i = (this.PageNum - 1) * this.Args.RecordsPerPage; i != this.PageNum * this.Args.RecordsPerPage && i < lst.Length; i++)
                yield return refCreator(lst[i]);
        }
    }
}
