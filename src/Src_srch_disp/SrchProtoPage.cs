/*
 * Builds the state of one search page and hands it to a result control. LoadRequest stores the
 * parameters and the argument reader, runs the Init hook, then InitControls. InitControls resolves
 * the search request, then the view, using the shared memory cache keyed by kind name and user. It
 * then creates the result control, fills its search arguments, and adjusts the view's block ids
 * under a lock before passing it on. PrepareAnswerData delegates to that control, so LoadRequest
 * must run first.
 */
using Briraria.Delo.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Caching.Memory;
using Briraria.Delo.Abstractions.DI;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo96.Api.Entities;
using Briraria.Delo96.Api.Entities.Helpers;
using Briraria.Delo96.Api;


namespace Briraria.Delo.Srch
{
    /// <summary>
    /// The Search page processor
    /// </summary>
    public class SrchProtoPage : ProtoSrchProcessor
    {
        /// <summary>
        /// Resolved once per instance from the static provider. Cached views are therefore shared
        /// objects that every page instance using the same cache can see.
        /// </summary>
        private IMemoryCache MemoryCache = StaticServiceProvider.ServiceProvider.GetRequiredService<IMemoryCache>();

        /// <summary>
        /// Set by InitControls. It may be the same instance held in the memory cache, so edits to
        /// it reach other requests; this is why those edits happen under a lock.
        /// </summary>
        protected SRCH_VIEW_Entity CurrentView;

        /// <summary>
        /// A value set before LoadRequest is kept, because InitControls only loads or creates a
        /// request while this is null.
        /// </summary>
        public SRCH_REQUEST_Entity CurrentRequest { get; set; }

        private SrchViewFactory SrchViewFactory => StaticServiceProvider.GetService<SrchViewFactory>();

        /// <summary>
        /// Initialize page operation parameters
        /// </summary>
        public override Task LoadRequest(ISrchParams srchParams, Func<string, string> getRequestParam)
        {
            // A direct cast, so an ISrchParams of another type throws InvalidCastException, while
            // null stays null.
            SrchReqParams = (SrchReqParams)srchParams;
            GetRequestParam = getRequestParam;
            // Init runs before InitControls, so an override can set CurrentRequest or other state
            // that InitControls then keeps.
            Init();
            InitControls();
            return Task.CompletedTask;
        }

        protected virtual void Init()
        {

        }

        public override Task PrepareAnswerData(string method)
        {
            // Uses the ResultControl created in InitControls.
            return ResultControl.PrepareAnswerData(method);
        }

        private void InitControls()
        {
            // A missing or zero isn_request argument means no stored request. A loaded request is
            // copied into SrchReqParams only when none is there yet, and GetVcMode later reads
            // that copy.
            var argIsn = GetIntArgNull("isn_request");

            if (CurrentRequest == null && argIsn.HasValue && argIsn != 0)
            {
                CurrentRequest = EntityHelper.Load<SRCH_REQUEST_Entity>(new SRCH_REQUEST_Ref(argIsn.Value));
                if (SrchReqParams != null && SrchReqParams.SrchRequest == null)
                    SrchReqParams.SrchRequest = CurrentRequest;
            }
            if (CurrentRequest == null)
            {
                // CurrentRequest is still null here, so the kind name comes from SrchReqParams or
                // the srch_kind_name argument.
                CurrentRequest = FavoriteRequest();
            }

            if (CurrentRequest.SRCH_KIND_NAME == "armfilter1")
            {
                // If no view is found for this kind, FavoritView turns "armfilter1|2" into
                // "wfolder1".
                CurrentRequest.SRCH_KIND_NAME = "armfilter1|2";
            }

            argIsn = GetIntArgNull("isn_view");
            // When there is no isn_view argument, the remembered view id is read from a key
            // "ISN_<kind>#<user>", for example "ISN_armfilter1|2#42" for user 42. The kind comes
            // from CurrentRequest, which is non-null by now.
            long? argViewIsn = argIsn == null ? MemoryCache.Get<long?>("ISN_" + SRCH_KIND_NAME + "#" + UserContext.Current.USER_CL.ISN_LCLASSIF) : argIsn;
            if (argViewIsn != null)
            {
                CurrentView = MemoryCache.Get<SRCH_VIEW_Entity>("VIEW#" + argViewIsn);
            }

            // Reloads on a cache miss, or when the cached view's id differs from the requested
            // one. An explicit id loads that view; otherwise the user's favourite view or a
            // default view is used.
            if (CurrentView == null || (argViewIsn != null && CurrentView.ISN_VIEW != argViewIsn))
            {
                CurrentView = argViewIsn.HasValue ? EntityHelper.Load<SRCH_VIEW_Entity>(new SRCH_VIEW_Ref(argViewIsn.Value)) : FavoritView(SRCH_KIND_NAME);

                // Both entries expire after one day. An explicit isn_view therefore also becomes
                // the remembered id for later calls with the same kind and user and no argument.
                MemoryCache.Set("ISN_" + SRCH_KIND_NAME + "#" + UserContext.Current.USER_CL.ISN_LCLASSIF, CurrentView.ISN_VIEW, TimeSpan.FromDays(1));
                MemoryCache.Set("VIEW#" + CurrentView.ISN_VIEW, CurrentView, TimeSpan.FromDays(1));
            }

            // The factory picks the control from CurrentView, so the view must be resolved first.
            // SetSearchArguments then fills the control's Args from CurrentRequest.
            ResultControl = CreateResultControl();
            SetSearchArguments(ResultControl.Args);

            var vcmode = GetVcMode();
            //просмотр из общего кэша меняется на время построения, поэтому одним запросом за раз
            lock (CurrentView)
            {
                // Because the view instance is shared, the lock serialises the block id edits and
                // LoadView. Without a mode, UnCorrectView restores base ids that an earlier
                // request may have renamed.
                if (!string.IsNullOrEmpty(vcmode))
                {
                    CorrectView(CurrentView, vcmode);
                }
                else
                {
                    UnCorrectView(CurrentView);
                }
                //если используется, то нужно передать CurrentView
                if (ResultControl is IUseSrchView useSrchView)
                {
                    // Called inside the lock so the control reads the ids as corrected for this
                    // request.
                    useSrchView.LoadView(CurrentView, SrchReqParams);
                }
            }
        }

        public virtual IViewResult CreateResultControl()
        {
            return SrchViewFactory.CreateResutControl(CurrentView);
        }

        #region from SRCH_VIEW
        /// <summary> Возвращает имя просмотра </summary>
        protected virtual string SRCH_KIND_NAME
        {
            get
            {
                // Priority: the current request's kind, then SrchReqParams, then the
                // srch_kind_name argument. The result is null when none has a value.
                if (CurrentRequest != null)
                {
                    return CurrentRequest.SRCH_KIND_NAME;
                }

                if (SrchReqParams != null && !string.IsNullOrEmpty(SrchReqParams.SRCH_KIND_NAME))
                {
                    return SrchReqParams.SRCH_KIND_NAME;
                }

                var srch_kind_name = GetArg("srch_kind_name");
                if (!string.IsNullOrEmpty(srch_kind_name))
                    return srch_kind_name;

                return null;
            }
        }

        /// <summary>
        /// Выполняет подготовку аргументов поиска в соответствии с условиями поиска
        /// </summary>
        protected virtual void SetSearchArguments(SearchArguments args)
        {
            // The user ISN comes from WorkContext here, while InitControls uses UserContext.
            Srch_Helper.SetSearchArguments(CurrentRequest, args, WorkContext.Current.User().ISN_LCLASSIF);
        }


        protected virtual SRCH_VIEW_Entity FavoritView(string srch_kind_name)
        {
            // Searches views of the given kind linked to the user's ISN through the
            // USER_VIEW.ISN_USER criterion and returns the first one. With no match, fallback
            // kinds are tried recursively. For example, "armfilter1|2" becomes "wfolder1"; if that
            // also finds nothing, no prefix matches, so DefaultSrchView("wfolder1") is returned.
            var usr = UserContext.Current.USER_CL;
            var sq = new Query<SRCH_VIEW_Entity>();
            sq.SetCriterion<string>(v => v.SRCH_KIND_NAME, srch_kind_name);
            sq.SA.Criteria["USER_VIEW.ISN_USER"] = usr.ISN_LCLASSIF.ToString();

            var lst = EntityHelper.Search<SRCH_VIEW_Entity>(sq);
            if (lst.Count == 0 && srch_kind_name.StartsWith("armfilter"))
            {
                srch_kind_name = srch_kind_name.Replace("armfilter", "wfolder").Replace("1|2", "1");
                return FavoritView(srch_kind_name);
            }

            if (lst.Count == 0 && srch_kind_name.StartsWith("mtg_meeting"))
            {
                srch_kind_name = "wMTG_MEETING";
                return FavoritView(srch_kind_name);
            }

            if (lst.Count == 0 && srch_kind_name.StartsWith("wfolderA"))
            {
                srch_kind_name = "dossier";
                return FavoritView(srch_kind_name);
            }

            if (lst.Count == 0)
                return SrchViewFactory.DefaultSrchView(srch_kind_name);

            return lst[0];
        }


        protected virtual SRCH_REQUEST_Entity FavoriteRequest()
        {
            // An empty request carrying only the kind name, so SetSearchArguments works without
            // stored criteria.
            var request = EntityUpdateHelper.CreateEmpty<SRCH_REQUEST_Entity>();
            request.SRCH_KIND_NAME = SRCH_KIND_NAME;

            return request;
        }

        private string GetVcMode()
        {
            // Reads the PARAMS of the request stored in SrchReqParams. "vcMode=repeat" gives
            // "repeat". Only the literal "vcMode=" is removed, so any other text in PARAMS stays
            // and will not match the exact values that CorrectView checks.
            if (SrchReqParams != null && SrchReqParams.SrchRequest != null)
            {
                var vcMode = SrchReqParams.SrchRequest.PARAMS;

                if (string.IsNullOrEmpty(vcMode))
                {
                    return null;
                }

                if (vcMode.Contains("vcMode"))
                {
                    return vcMode.Replace("vcMode=", "");
                }

                return null;
            }

            return null;
        }

        private void CorrectView(SRCH_VIEW_Entity view, string vc_mode)
        {
            // Renames only the first descriptor with the matching BLOCK_ID. "repeat" and
            // "regtoday" both target "Rc().FREE_NUM", and "regPRJ" targets "Prj().FREE_NUM". Any
            // other mode leaves the view unchanged.
            if (vc_mode == "repeat")
            {
                var disp =
                    view.SRCH_VIEW_DESC_List.Where(c => c.BLOCK_ID == "Rc().FREE_NUM").FirstOrDefault();

                if (disp != null)
                {
                    disp.BLOCK_ID = "Rc().FREE_NUM_Repeat";
                }
            }

            if (vc_mode == "regtoday")
            {
                var disp =
                    view.SRCH_VIEW_DESC_List.Where(c => c.BLOCK_ID == "Rc().FREE_NUM").FirstOrDefault();

                if (disp != null)
                {
                    disp.BLOCK_ID = "Rc().FREE_NUM_Regtoday";
                }
            }
            if (vc_mode == "regPRJ")
            {
                var disp =
                    view.SRCH_VIEW_DESC_List.Where(c => c.BLOCK_ID == "Prj().FREE_NUM").FirstOrDefault();

                if (disp != null)
                {
                    disp.BLOCK_ID = "Prj().FREE_NUM_REG";
                }
            }
        }
        private void UnCorrectView(SRCH_VIEW_Entity view)
        {
            // Reverses each rename made by CorrectView, again only for the first match of each id.
            var disp =
                view.SRCH_VIEW_DESC_List.Where(c => c.BLOCK_ID == "Rc().FREE_NUM_Repeat").FirstOrDefault();

            if (disp != null)
            {
                disp.BLOCK_ID = "Rc().FREE_NUM";
            }

            disp =
                view.SRCH_VIEW_DESC_List.Where(c => c.BLOCK_ID == "Rc().FREE_NUM_Regtoday").FirstOrDefault();

            if (disp != null)
            {
                disp.BLOCK_ID = "Rc().FREE_NUM";
            }
            disp =
                view.SRCH_VIEW_DESC_List.Where(c => c.BLOCK_ID == "Prj().FREE_NUM_REG").FirstOrDefault();

            if (disp != null)
            {
                disp.BLOCK_ID = "Prj().FREE_NUM";
            }

        }
        #endregion

        /// <summary>
        /// Выбирает пары выделенных строк, вид которых входит в заданный список видов
        /// </summary>
        public IEnumerable<string> MarkedPairs(string source, params string[] kinds)
        {
            // Entries are split on ',' and ';' and have the form "id:kind". The text between the
            // first and second colon is the kind. For example, "1:doc,2:rc;3:doc" with kinds "doc"
            // yields "1:doc" and "3:doc". With no kinds, every entry is returned. When kinds are
            // given, each entry must contain a colon.
            string[] parts = (source ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in parts)
                if (kinds.Length == 0 || kinds.Contains(s.Split(':')[1]))
                    yield return s;
        }
    }
}
