/*
 * Renders a search result as an HTML table driven by a configured search view. LoadView stores the
 * view, creates Formater with the kind's template bodies in its local scope, and BuildView turns
 * the view descriptors into column expressions "$col0", "$col1"… and a second-row expression
 * "$row1_body". PrepareAnswerData settles the sort, sets ordering and paging on Args, and reads
 * the first chunk of rows, re-registering page-scope values each time. Render then writes
 * "$TableB", the rows through RenderRows or RowsRender, and "$TableE", fetching further chunks
 * while PrepareNextPageData finds rows. State is shared through Formater, PageScope, Args and
 * CurrentView, so LoadView must run before PrepareAnswerData, and PrepareAnswerData before Render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Briraria.Delo.Abstractions;
using Briraria.Delo.Abstractions.Http;
using Briraria.Delo.Common;
using Briraria.Delo.Utils;
using Briraria.Delo96.Api;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch
{
    public class SrchViewBaseControl : SrchResult, IViewResult, IResult, IPrepareData, IUseSrchView
    {
        /// <summary>
        /// Gives HeaderColumns an empty list before any view is loaded; BuildView replaces it.
        /// </summary>
        public SrchViewBaseControl()
        {
            HeaderColumns = new List<ColumnLabel>();
        }

        /// <summary>
        /// Stays null until LoadView runs, and LoadView replaces it on each call. BuildView,
        /// SetOrderBy, BindTemplate and RenderIds all read it.
        /// </summary>
        public FormatExpression Formater;

        public string RowHeightClass
        {
            get
            {
                // With no view or no HEIGHT the class is empty; a HEIGHT of 3 gives "rowheight3".
                if (CurrentView == null || !CurrentView.HEIGHT.HasValue)
                    return string.Empty;
                return "rowheight" + CurrentView.HEIGHT.Value;
            }
        }

        /// <summary>
        /// Once set by BindTemplateErrorMessage, every later BindTemplate call returns an empty
        /// string without evaluating anything.
        /// </summary>
        private bool BindTemplateError = false;

        public object Page { get; set; }

        /// <summary>
        /// One static header set is shared by every instance and returned through
        /// IResult.ResultHeaders.
        /// </summary>
        private static IResponseHeaders htmlRH = new ResponseHeaders()
        {
            StatusCode = 200,
            ContentType = "text/html; charset=utf-8",
            Headers = new System.Collections.Specialized.NameValueCollection(),
        };
        /// <summary>
        /// Running row number that is never reset here, so it keeps counting across decor chunks.
        /// RenderIds relies on it being 1 to spot the first id.
        /// </summary>
        protected int rn = 1;

        /// <summary>
        /// Largest number of rows read per chunk. The default Int32.MaxValue makes each page a
        /// single chunk.
        /// </summary>
        public int DecorPageSize { get; set; } = Int32.MaxValue;
        public virtual bool IsSkipAr => false;

        public virtual SRCH_VIEW_Entity[] ViewToRegs { get; }

        /// <summary>
        /// Formater's root expression is "{$templ}", so putting "{name}" into "$templ" makes Eval
        /// render the named template. For example, "$col0" becomes "{$col0}". On an exception,
        /// BindTemplateErrorMessage rethrows, so the empty result comes back only after an earlier
        /// failure.
        /// </summary>
        public string BindTemplate(string template = "$row", object source = null)
        {
            if (!BindTemplateError)
            {
                PageScope.PutValue("$templ", $"{{{template}}}");
                try
                {
                    return Formater.Eval(source, PageScope);
                }
                catch (Exception e)
                {
                    BindTemplateErrorMessage(e);
                }
            }
            return "";
        }

        /// <summary>
        /// A null view is ignored and the previous state is kept. FillReqParams must come before
        /// BuildView, because BuildView reads SrchReqParams.SortOrder.
        /// </summary>
        public virtual void LoadView(SRCH_VIEW_Entity view, SrchReqParams srchReqParams = null)
        {
            if (view == null)
                return;
            CurrentView = view;
            FillReqParams(srchReqParams);
            Formater =
                new FormatExpression("{$templ}").PutValue("$encode", "html");
            // Only templates with an empty DesignerLabel are registered by name, each with its
            // body trimmed. GetTemplate looks up the others separately.
            var templates = SupportedTemplates(view.SRCH_KIND_NAME).Where(t => String.IsNullOrEmpty(t.DesignerLabel));
            foreach (Template t in templates)
                Formater.LocalScope.PutValue(t.Name, t.Body.Trim());
            BuildView(view);
        }

        /// <summary>
        /// Runs again for every chunk read by PrepareNextPageData. It needs CurrentView to be set,
        /// because the template functions are registered per view kind.
        /// </summary>
        protected virtual void RegisterFunctions()
        {
            var viewContext = WorkContext.Current.ViewContext();
            PageScope.PutValue("$card_id", viewContext.CURRENT_CARD);
            PageScope.PutValue("$cabinet_id", viewContext.CURRENT_CAB);
            // The context URL is stored packed; see packUrl.
            PageScope.PutValue("$ViewContext", packUrl(viewContext.ToUrl));
            PageScope.PutValue("HeaderColumns", HeaderColumns);
            this.TemplatesManager.RegisterFunctions(PageScope, CurrentView.SRCH_KIND_NAME);
            PageScope.RegisterFunc("CurrentSort", CurrentSort);
            
            // The user setting picks which edit page the signature link opens. Placeholders such
            // as {$ISN_DOC} are filled when the link is evaluated for a row.
            var useNewPrjRc = UserContext.Current.USER_CL.Parms.UseNewPrjRc;

            PageScope.PutValue("$sign_viza_link",
                useNewPrjRc
                    ? "<a target = 'popMan' title = '{$title}' href = '../../Project/?&popName=edit_visasign&rc_id={$ISN_DOC}&amp;isn_viza_sign={$ISN_VIZA_SIGN}'>{$DESCRIPTION}</a>"
                    : "<a target = 'popMan' title = '{$title}' href = '../../WebRC/VISA_SIGN/VISA_SIGN_Edit.html?rc_id={$ISN_DOC}&amp;isn_viza_sign={$ISN_VIZA_SIGN}'>{$DESCRIPTION}</a>");
        }

        /// <summary>
        /// When PARAMS is set, the prefix opens two braces that BuildView closes with "}}". For
        /// example, PARAMS "x" gives "=&gt;{$vdParams={'x'}}{=&gt;{".
        /// </summary>
        protected string ViewDescParams(SRCH_VIEW_DESC_Entity vd)
        {
            if (!string.IsNullOrEmpty(vd.PARAMS)) return "=>{$vdParams={'" + vd.PARAMS + "'}}{=>{";
            return "";
        }

        /// <summary>
        /// Descriptors with ROW_NUM 0, ordered by COLUMN_NUM, become the cell expressions.
        /// Descriptors with ROW_NUM 1, ordered by ORDERNUM, are joined into a single second-row
        /// expression.
        /// </summary>
        protected virtual void BuildView(SRCH_VIEW_Entity view)
        {
            var feViewBuilder = new FeViewBuilder();
            HeaderColumns = new List<ColumnLabel>();
            feViewBuilder.FillHeaderColumns(view, HeaderColumns, SrchReqParams.SortOrder);
            // Заголовок таблицы
            string s = "";
            int i = 0;
            foreach (
                SRCH_VIEW_DESC_Entity fe in
                    view.SRCH_VIEW_DESC_List.Where(vd => vd.ROW_NUM == 0).OrderBy(vd => vd.COLUMN_NUM))
            {
                string exp = feViewBuilder.FeExp(fe, view.SRCH_KIND_NAME);
                // The index advances only when an expression exists, so the "$col" names stay
                // contiguous from 0.
                if (exp != null)
                    Formater.LocalScope.PutValue("$col" + i++, exp);
            }

            // Тело таблицы, первая строка (строка 1)
            s = "";
            var fs =
                view.SRCH_VIEW_DESC_List.Where(vd => vd.ROW_NUM == 1).OrderBy(vd => vd.ORDERNUM).ToArray();
            // ts is parallel to fs, and an entry is null where no template matches the block id.
            var ts = fs.Select(vd => GetTemplate(vd.BLOCK_ID, view.SRCH_KIND_NAME)).ToArray();

            // удаление разделителей в начале и в конце
            for (int k = 0; k < ts.Length; k++)
            {
                if (ts[k] != null && !ts[k].IsDelimeter())
                    break;
                ts[k] = null;
            }

            for (int k = ts.Length - 1; k != -1; k--)
            {
                if (ts[k] != null && !ts[k].IsDelimeter())
                    break;
                ts[k] = null;
            }

            // защита от двойных разделителей (не идеально: разделитель+пробелы+разделитель)
            bool afterDelimiter = false;
            // Nulls are skipped, so two delimiters separated only by missing templates also
            // collapse. For example, [D, A, D, D, B, D] after trimming and this pass becomes
            // [null, A, D, null, B, null].
            for (int k = 0; k < ts.Length; k++)
            {
                if (ts[k] == null)
                    continue;
                if (ts[k].IsDelimeter())
                {
                    if (afterDelimiter)
                        ts[k] = null;
                    else
                        afterDelimiter = true;
                }
                else
                    afterDelimiter = false;
            }

            // формирование последней конкатенации
            for (int k = 0; k < ts.Length; k++)
            {
                if (ts[k] != null)
                {
                    string fieldFormat = ""; // Формат поля
                    if (ts[k].IsDelimeter())
                        fieldFormat = ts[k].Body;
                    else
                    {
                        // fs[k] and ts[k] describe the same descriptor, because both arrays share
                        // their indices.
                        string prms = ViewDescParams(fs[k]);
                        string postparams = (prms != "" ? "}}" : "");
                        // The label is HTML-encoded and followed by a colon entity and a
                        // non-breaking space. After it comes the block source piped into its
                        // flattened body.
                        fieldFormat =
                            // надпись перед блоком 
                            "{label$({'" + HttpUtility.HtmlEncode(fs[k].LABEL) + "&colon;&nbsp;'})}" +
                            // блок в label$
                            "{" + prms +
                            ts[k].SOURCE + "=>" + SkipTabulation(ts[k].Body) +
                            postparams + "&nbsp;}";
                        fieldFormat = WrapInBlock(fs[k], fieldFormat);
                    }

                    s += fieldFormat;
                }
            }

            // Without header columns, a non-empty second row still gets one blank column, so
            // HeaderColumns.Count is not zero when rendering.
            if (HeaderColumns.Count == 0 && s != "")
                HeaderColumns.Add(new ColumnLabel {Label = " ", OrderBy = ""});
            Formater.LocalScope.PutValue("$row1_body", s);
            // RenderRows writes the extra footer row only when this is 2.
            if (s != "") RowsPerRecord = 2;
            else RowsPerRecord = 1;
        }

        //Если блок в таблице для показа может содержать несколько строчек (например, ссылки, относящиеся к карточке РК),
        //то оборачивает его в div с отступами
        private string WrapInBlock(SRCH_VIEW_DESC_Entity svdEntity, string source)
        {
            // Only the listed block ids get the spaced div wrapper; any other block is returned
            // unchanged.
            switch (svdEntity.BLOCK_ID)
            {
                case "Rc().Resolution_My_List_1":
                case "Rc().Resolution_List_1":
                case "Rc().REF_LINK_List_withoutfile_1":
                case "Rc().REF_LINK_List_withfile_1":
                case "Prj().REF_LINK_List_1":
                case "Prj().REF_FILE_List_1":
                case "Prj().REF_VISA_List_1":
                case "Prj().REF_VISA_List_2":
                case "Prj().REF_VISA_List_3":
                case "Rc().Delo_Information":
                case "Rc().REF_FILE_List_1":
                case "Res().Reply_List_With_Text":
                    return "{'<div style=\"margin:10px 0\" class=\"row1-block\">'}" + source + "{'</div>'}";
                default:
                    return source;
            }
        }


        protected string SkipTabulation(string s)
        {
            // Strips line breaks and tabs so the template body fits inside one expression. It also
            // replaces the ",двтч," token with the HTML colon reference "&#58;".
            return s.Replace("\r\n", "").Replace("\t", "").Replace(",двтч,", "&#58;");
        }

        public virtual IEnumerable<Template> SupportedTemplates(string srch_kind_name)
        {
            return TemplatesManager.SupportedTemplates(srch_kind_name);
        }

        /// <summary>
        /// Resolved from the static service provider on every access.
        /// </summary>
        private TemplatesManager TemplatesManager =>
            Delo.Abstractions.DI.StaticServiceProvider.GetService<TemplatesManager>();

        /// <summary>
        /// Attribute blocks are built on the fly. For any other id, the last non-print-only
        /// template with that name wins, so a later duplicate overrides an earlier one.
        /// </summary>
        public Template GetTemplate(string blockId, string srch_kind_name)
        {
            if (blockId.StartsWith("AR_DESCRIPT."))
                return GetTemplateForArDescript(blockId, srch_kind_name);

            return SupportedTemplates(srch_kind_name).LastOrDefault(t => t.Name == blockId && t.ForPrintOnly != "1");
        }

        protected Template GetTemplateForArDescript(string blockId, string srch_kind_name)
        {
            // 12 is the length of "AR_DESCRIPT.", so "AR_DESCRIPT.15" loads entry 15. int.Parse
            // throws if the suffix is not numeric.
            var arDescript = EntityHelper.Load<AR_DESCRIPT_Entity>(new AR_DESCRIPT_Ref(int.Parse(blockId.Substring(12))));
            if (arDescript == null)
                return null;

            var template = new Template();
            template.Name = blockId;
            template.DesignerLabel = arDescript.UI_NAME;

            // This is a substring test against the semicolon-joined list, so any kind name
            // contained in that text takes the project-value branch.
            if ("wsrch_prj;wfolder7;wfolder8;wfolder9".Contains(srch_kind_name))
            {
                template.SOURCE = "Rc().AR_PRJ_VALUE_List.First().[\"" +
                                  arDescript.API_NAME.ToUpper() + "\"]";
            }
            else
            {
                var owner = arDescript.OWNER;

                // Owner "T" reads through ArRubric. Any other owner reads the first card value
                // list, keyed by the upper-cased API name.
                if (owner == "T")
                    template.SOURCE = "ArRubric(" + arDescript.API_NAME.ToUpper() + ")";
                else
                {
                    template.SOURCE = "Rc().AR_RC_VALUE_List.First().[\"" +
                                      arDescript.API_NAME.ToUpper() + "\"]";
                }
            }

            // The cell format depends on the attribute type. Types that are not listed output the
            // values separated by ", ".
            switch (arDescript.AR_TYPE)
            {
                case "date":
                    template.Body = @"{:{$d}}";
                    break;
                case "decimal":
                    template.Body = @"{:g}";
                    break;
                case "flag":
                    template.Body = @"{?1:да:нет}";
                    break;
                default:
                    template.Body = @"{.}{br({', '})}";
                    break;
            }

            return template;
        }

        public List<ColumnLabel> HeaderColumns { get; protected set; }

        /// <summary>
        /// A column matches SSort exactly for ascending and with a leading "-" for descending. For
        /// example, OrderBy "DATE" with SSort "-DATE" gives "muted sortdn".
        /// </summary>
        private string CurrentSort(ColumnLabel cl)
        {
            if (cl.OrderBy == SSort)
                return "muted sortup";
            else if ("-" + cl.OrderBy == SSort)
                return "muted sortdn";
            return "muted";
        }

        protected virtual void SetOrderBy(SearchArguments args)
        {
            // A leading "-" in SSort means descending. Trim removes dashes from both ends to get
            // the bare expression.
            bool desc = SSort.StartsWith("-");
            string orderByExpFromView = SSort.Trim('-');
            // This must run before the default is assigned below, because it captures the incoming
            // order.
            if (!String.IsNullOrEmpty(this.Args.OrderBy) && this.Args.OrderBy.Contains("BY_ARGS"))
                this.OrderByAdd = args.OrderBy;

            args.OrderBy = "DOC.KIND_DOC ASC|DOC.DUE_DOCGROUP ASC|DOC.ORDER_NUM ASC";

            if (orderByExpFromView.Contains("AR_RC_VALUE") || orderByExpFromView.Contains("AR_PRJ_VALUE"))
                args.OrderBy = orderByExpFromView + (desc ? " DESC" : " ASC");

            else if (Formater.LocalScope.TryGetValue(1, orderByExpFromView, out object value))
            {
                string o = (string)value;

                // Swaps the directions through a temporary marker so they are not swapped twice.
                // For example, "A ASC|B DESC" becomes "A DESC|B ASC".
                if (desc)
                    o = o.Replace(" DESC", " xxx").Replace(" ASC", " DESC").Replace(" xxx", " ASC");
                args.OrderBy = o;
            }

            // Whenever OrderByAdd is set, this fixed order replaces any order chosen above.
            if (!string.IsNullOrEmpty(OrderByAdd))
                args.OrderBy = "ISN_REF_SEND ASC";

            // When the view has no PAGE_SIZE, pages hold 12 records.
            args.RecordsPerPage = CurrentView.PAGE_SIZE.GetValueOrDefault(12);

            if (!String.IsNullOrEmpty(args.OrderBy))
            {
                if (args.OrderBy.Contains("vc."))
                {
                    // An order that uses the "vc" alias needs the access-card table joined under
                    // that alias, limited to the current card. The table is prefixed with "DOC."
                    // unless the result is DOC_RC.
                    var svArgs = args.Compose("vc", "left join",
                        (args.Result != "DOC_RC" ? "DOC." : "") + "REF_ACCESS_CARD");
                    svArgs.Criteria["DUE"] = WorkContext.Current.ViewContext().CURRENT_CARD;
                }
                else if (args.OrderBy.Contains("FILE_COUNT_VISIBLE", StringComparison.InvariantCulture))
                {
                    // The hidden-files count becomes the full count when the user may see hidden
                    // files of the matching kind. Only the first matching branch applies.
                    if (args.OrderBy.Contains("DOC") && !UserContext.Current.USER_CL.Parms.DONT_SHOW_DOC_HIDDEN_FILES)
                        args.OrderBy = args.OrderBy.Replace("FILE_COUNT_VISIBLE", "FILE_COUNT");
                    else if (args.OrderBy.Contains("PRJ") && !UserContext.Current.USER_CL.Parms.DONT_SHOW_PRJ_HIDDEN_FILES)
                        args.OrderBy = args.OrderBy.Replace("FILE_COUNT_VISIBLE", "FILE_COUNT");
                    else if (Args.Result == "DOC_RC" && !UserContext.Current.USER_CL.Parms.DONT_SHOW_DOC_HIDDEN_FILES)
                        args.OrderBy = args.OrderBy.Replace("FILE_COUNT_VISIBLE", "FILE_COUNT");
                    else if (Args.Result == "PRJ_RC" && !UserContext.Current.USER_CL.Parms.DONT_SHOW_PRJ_HIDDEN_FILES)
                        args.OrderBy = args.OrderBy.Replace("FILE_COUNT_VISIBLE", "FILE_COUNT");
                }
            }
        }

        /// <summary>
        /// Two more than the number of header columns.
        /// </summary>
        public virtual int ColumnsCount => HeaderColumns.Count + 2;

        public virtual int RowsPerRecord { get; set; }

        [Obsolete("Переходим на IPrepareData.PrepareAnswerData")]
        public virtual void InitResult()
        {
        }

        public virtual Task PrepareAnswerData(string method)
        {
            // An empty SSort, the text "null" or a lone "-" all fall back to the view's ORDERBY,
            // prefixed with "-" when SORT_DIRECTION is -1.
            if (string.IsNullOrEmpty(SSort) || SSort == "null" || SSort == "-")
                SSort = (CurrentView.SORT_DIRECTION == -1 ? "-" : "") + CurrentView.ORDERBY;

            // Ordering and RecordsPerPage are placed in Args before the ids and rows are read.
            SetOrderBy(Args);

            ReadAllIDs();

            // The ids and print methods read up to 5000 rows from the first row.
            if (method == "allids" || method == "print")
            {
                Args.StartRowIndex = 0;
                Args.RecordsPerPage = 5000;
            }
            else if (Args.StartRowIndex == 0 && Args.RecordsPerPage != 0 && !Args.ContainsKey("TalePage"))
            {
                // Page 0 is treated as page 1. With 12 records per page, page 3 starts at row 24.
                if (PageNum == 0) PageNum = 1;
                Args.StartRowIndex = Args.RecordsPerPage * (PageNum - 1);
            }

            PrepareNextPageData();

            // When a page past the end comes back empty, this steps back one page. DecorPageNum is
            // reset so the chunking starts over.
            if (DataSource.Length == 0 && Args.TotalRecords > 0 && MarkedIds.StoreKey == null)
            {
                //если запрошенная страница пустая, и это не связано с тем, что пользователь отменил выбрал страницу в UI,
                //открываем предыдущую страницу
                Args.StartRowIndex -= Args.RecordsPerPage;
                PageNum--;
                DecorPageNum = 0;
                PrepareNextPageData();
            }

            PreloadPageData();
            PrepareRenderer(method);

            return Task.CompletedTask;
        }

        public int PageSize { get; set; }

        public int DecorPageNum { get; set; }

        protected virtual void ClearPrevDecorData()
        {
            foreach (var r in DataSource.OfType<EntityBase>().Select(e => e.Ref))
                EntityHelper.RegisterChanged(r);
        }

        /// <summary>
        /// The first call records PageSize. Each later call marks the previous chunk's entities as
        /// changed and moves the start forward by DecorPageSize. Reading stops once DecorPageNum ×
        /// DecorPageSize reaches PageSize. For example, with PageSize 10 and DecorPageSize 5,
        /// chunks start at +0 and +5, and the third call returns false.
        /// </summary>
        public virtual bool PrepareNextPageData()
        {
            if (DecorPageNum == 0)
                PageSize = Args.RecordsPerPage;
            else
                ClearPrevDecorData();

            if (DecorPageNum > 0 && DecorPageNum * DecorPageSize >= PageSize)
                return false;

            DecorPageNum++;
            int recsPerPageOrig = Args.RecordsPerPage;
            Args.RecordsPerPage = Math.Min(Args.RecordsPerPage, DecorPageSize);
            Args.StartRowIndex += DecorPageNum > 1 ? DecorPageSize : 0;
            // A preset page size overrides the chunk size for this read.
            if (PageSizeRequest > 0) //Если задали заранее размер страницы, то искать надо именно столько записей на страницу
                Args.RecordsPerPage = PageSizeRequest;

            var rows = ReadPageRows();
            // RecordsPerPage is restored so the next chunk and the paging math see the page size
            // rather than the chunk size.
            Args.RecordsPerPage = recsPerPageOrig;
            DataSource = rows.OfType<object>().ToArray();
            RegisterFunctions();
            if (GetID != null && MarkedIds.CurrentPos != -1)
            {
                // Turns an absolute marked position into one within the page. For example,
                // position 27 with PageSize 12 on page 3 becomes 3. A position outside the rows
                // read is reset to -1.
                MarkedIds.CurrentPos = MarkedIds.CurrentPos - PageSize * (PageNum - 1);
                var i = MarkedIds.CurrentPos;
                if (i > -1 && i < DataSource.Length)
                {
                    MarkedIds.CurrentIds = GetID(DataSource[i]);
                }
                else 
                { 
                    MarkedIds.CurrentPos = -1; 
                }
            }
            return DataSource.Length > 0;
        }

        public virtual void PrepareRenderer(string method)
        {
            // The rows and ids methods output only rows, so the table start and end templates are
            // blanked.
            if (method == "rows" || method == "allids")
            {
                Formater.LocalScope.PutValue("$TableB", "");
                Formater.LocalScope.PutValue("$TableE", "");
            }

            if (method == "allids")
            {
                RowsRender = RenderIds;
            }
        }

        protected void BindTemplateErrorMessage(Exception ex)
        {
            // The flag is set before throwing, so every later BindTemplate call returns an empty
            // string.
            BindTemplateError = true;
            throw AppTrace.Err("Ошибка при построении таблицы. Exception: {0}, Templates: {1}", ex.Message,
                String.Join(", ", CurrentView.SRCH_VIEW_DESC_List.Select(desc => desc.BLOCK_ID)));
        }

        IResponseHeaders IResult.ResultHeaders => htmlRH;

        /// <summary>
        /// Reference results read their rows but render none.
        /// </summary>
        public virtual void PrepareDataSourceRender() =>
            DataSourceRender = IsRefResult ? Array.Empty<object>() : DataSource;


        private bool PrepareNextPageRenderData()
        {
            if (!PrepareNextPageData())
                return false;

            PrepareDataSourceRender();

            return true;
        }

        /// <summary>
        /// The first chunk was already read by PrepareAnswerData. The loop renders it, then keeps
        /// fetching and rendering chunks until PrepareNextPageData returns false.
        /// </summary>
        public virtual Task Render(IPumpWriter rw)
        {
            PrepareDataSourceRender();

            var tw = rw.TextWriter;

            PageScope.PutValue("RowsPerRecord", RowsPerRecord);
            var s = BindTemplate("$TableB", this);
            tw.Write(s);
            do
            {
                if (RowsRender != null)
                    RowsRender(tw);
                else
                    RenderRows(tw);
            } while (PrepareNextPageRenderData());

            s = BindTemplate("$TableE", this);
            tw.Write(s);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Each record writes "$TableRowB", then one wrapped cell per header column from "$col0"
        /// onward, then closes the row. When RowsPerRecord is 2, it adds a footer row with a blank
        /// first cell and a cell spanning all header columns.
        /// </summary>
        public virtual void RenderRows(TextWriter tw)
        {
            foreach (var r in DataSourceRender)
            {
                AddRowData(r);
                PageScope.PutValue("$rownum", rn++);
                var s = BindTemplate("$TableRowB", r);
                tw.Write(s);
                for (int i = 0; i != HeaderColumns.Count; i++)
                {
                    tw.Write(@"<td><div class=""cCont"">"); // cCont для авторастяжки
                    s = BindTemplate("$col" + i, r);
                    tw.Write(s);
                    tw.Write("</div></td>");
                }

                tw.Write("</tr>");
                if (RowsPerRecord == 2)
                {
                    tw.Write("<tr class='body itemFooter'><td></td><td colspan = '");
                    tw.Write(HeaderColumns.Count);
                    tw.Write("'>");
                    s = BindTemplate("$row1_body", r);
                    if (string.IsNullOrEmpty(s))
                        s = "&nbsp;";
                    // Removes the literal label text only when the block lacks the files icon
                    // markup, and removes the colon entity along with it when present.
                    if (s.Contains("Фaйлы") && !s.Contains("cabsprite files_icon")) //чтобы не удалило чего лишнего
                        s = s.Replace(s.Contains("Фaйлы&colon") ? "Фaйлы&colon;" : "Фaйлы", "&nbsp;");
                    tw.Write(s);
                    tw.Write("</td></tr>");
                }
            }
        }

        /// <summary>
        /// Bypasses BindTemplate and evaluates the id template directly. Ids are separated by ";",
        /// and nothing is written before the row counted as number 1.
        /// </summary>
        public virtual void RenderIds(TextWriter tw)
        {
            PageScope.PutValue("$templ", "{$id}");
            foreach (var r in DataSourceRender)
            {
                AddRowData(r);
                if (rn != 1)
                    tw.Write(@";");
                PageScope.PutValue("$rownum", rn++);
                var s = Formater.Eval(r, PageScope);
                tw.Write(s);
            }
        }

        protected virtual void AddRowData(object row)
        {
        }

        /// <summary>
        /// Replaces every '&amp;' and '=' with substitute characters. For example, "a=1&amp;b=2"
        /// becomes "aЯ1ЧbЯ2".
        /// </summary>
        private static string packUrl(string url)
        {
            return url.Replace('&', 'Ч').Replace('=', 'Я');
        }
    }
}
