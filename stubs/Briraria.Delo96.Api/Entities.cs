// Stand-in for the Delo server's typed entities (Briraria.Delo96.Api.Entities), their refs and helpers:
// the fields the module reads; any other field of the data file stays in the entity's bag.
using System.Text.Json.Serialization;
using Briraria.Delo.Abstractions.DI;
using Briraria.Delo.Common;

namespace Briraria.Delo96.Api
{
    public enum CardRight
    {
        CanGetReports = 0,
    }

    public class CmdArguments : Dictionary<string, object>;

    public class UserRights(Entities.USER_CL_Entity user)
    {
        /// <summary>The flag of the right in the FUNCLIST of the user's card, '0' when none.</summary>
        public char GetCardRightFlag(CardRight right, string due)
        {
            var funclist = user.USERCARD_List.FirstOrDefault(uc => uc.DUE == due)?.FUNCLIST ?? "";
            return (int)right < funclist.Length ? funclist[(int)right] : '0';
        }
    }
}

namespace Briraria.Delo96.Api.Entities
{
    public class EntityRef<T>(string table, object key) : EntityBaseRef(table, Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture))
        where T : EntityBase
    {
        public T Entity => EntityHelper.Load<T>(this);
    }

    public class ClassifEntity : EntityBase
    {
        public enum KindEnum
        {
            Classification,
            Rubric,
        }

        public long ISN_LCLASSIF { get; set; }
        public string CLASSIF_NAME { get; set; }
        public override string Key => ISN_LCLASSIF.ToString();
    }

    public class ClassifTree : ClassifEntity
    {
        public string DUE { get; set; }
    }

    public class USER_PARMS
    {
        public bool UseNewPrjRc { get; set; }
        public bool DONT_SHOW_DOC_HIDDEN_FILES { get; set; }
        public bool DONT_SHOW_PRJ_HIDDEN_FILES { get; set; }
    }

    public class USERCARD_Entity : EntityBase
    {
        public long ISN_LCLASSIF { get; set; }
        public string DUE { get; set; }
        public string FUNCLIST { get; set; }
        public long? ISN_CABINET { get; set; }
        public override string Key => $"{ISN_LCLASSIF}|{DUE}";
    }

    public class USER_CL_Entity : ClassifEntity
    {
        public List<USERCARD_Entity> USERCARD_List { get; set; } = new();
        public USER_PARMS Parms { get; set; } = new();

        [JsonIgnore]
        public UserRights Rights => new(this);
    }

    public class USER_CL_Ref(long isn) : EntityRef<USER_CL_Entity>("USER_CL", isn);

    public class DEPARTMENT_Entity : ClassifTree
    {
        public int CARD_FLAG { get; set; }
        public string CARD_NAME { get; set; }
        public long ISN_CARD { get; set; }

        [JsonIgnore]
        public DEPARTMENT_Ref CARD_Ref => new(ISN_CARD);
    }

    public class DEPARTMENT_Ref(long isn) : EntityRef<DEPARTMENT_Entity>("DEPARTMENT", isn);

    public class SRCH_REQ_DESC_Entity : EntityBase
    {
        public long ISN_REQUEST { get; set; }
        public string CRITERY_NAME { get; set; }
        public string VALUE { get; set; }
        public string DISP_VALUE { get; set; }
        public override string Key => $"{ISN_REQUEST}|{CRITERY_NAME}";
    }

    public class SRCH_REQUEST_Entity : EntityBase
    {
        public long ISN_REQUEST { get; set; }
        public string SRCH_KIND_NAME { get; set; }
        public string BASE_CONTROL { get; set; }
        public int PERSONAL { get; set; }
        public string REQUEST_NAME { get; set; }
        public int UTILITY_KIND { get; set; }
        public string PARAMS { get; set; }
        /// <summary>The table the request's search lists; the kind's name when empty.</summary>
        public string RESULT_KIND { get; set; }
        public List<SRCH_REQ_DESC_Entity> SRCH_REQ_DESC_List { get; set; } = new();
        public override string Key => ISN_REQUEST.ToString();
    }

    public class SRCH_REQUEST_Ref(long isn) : EntityRef<SRCH_REQUEST_Entity>("SRCH_REQUEST", isn);

    public class SRCH_VIEW_DESC_Entity : EntityBase
    {
        public long ISN_VIEW_DESC { get; set; }
        public long ISN_VIEW { get; set; }
        public string BLOCK_ID { get; set; }
        public string LABEL { get; set; }
        public string PARAMS { get; set; }
        public int ROW_NUM { get; set; }
        public int COLUMN_NUM { get; set; }
        public int ORDERNUM { get; set; }
        public override string Key => ISN_VIEW_DESC.ToString();
    }

    public class SRCH_VIEW_Entity : EntityBase
    {
        public long ISN_VIEW { get; set; }
        public string VIEW_NAME { get; set; }
        public string SRCH_KIND_NAME { get; set; }
        public string BASE_CONTROL { get; set; }
        public int PROTECTED { get; set; }
        public string ORDERBY { get; set; }
        public int SORT_DIRECTION { get; set; }
        public int? PAGE_SIZE { get; set; }
        public int? HEIGHT { get; set; }
        public int AUTO_REFRESH { get; set; }
        public int AUTO_SAVE_SORT { get; set; }
        public List<SRCH_VIEW_DESC_Entity> SRCH_VIEW_DESC_List { get; set; } = new();
        public override string Key => ISN_VIEW.ToString();
    }

    public class SRCH_VIEW_Ref(long isn) : EntityRef<SRCH_VIEW_Entity>("SRCH_VIEW", isn);

    /// <summary>Saving a view binds it to the current user (USER_VIEW) unless it is not personal.</summary>
    public class SRCH_VIEW_TRule : TRule
    {
        public bool not_personal { get; set; }

        public override void Apply(EntityBase entity)
        {
            if (!not_personal)
                entity.Bag["USER_VIEW"] = new List<object> { new Dictionary<string, object> { ["ISN_USER"] = WorkContext.Current.User()?.ISN_LCLASSIF } };
        }
    }

    public class AR_DESCRIPT_Entity : EntityBase
    {
        public long ISN_AR_DESCRIPT { get; set; }
        public string UI_NAME { get; set; }
        public string API_NAME { get; set; }
        public string OWNER { get; set; }
        public string AR_TYPE { get; set; }
        public int? MAX_LEN { get; set; }
        public override string Key => ISN_AR_DESCRIPT.ToString();
    }

    public class AR_DESCRIPT_Ref(long isn) : EntityRef<AR_DESCRIPT_Entity>("AR_DESCRIPT", isn);

    public class AR_CATEGORY_Entity : EntityBase
    {
        public long ISN_NODE { get; set; }
        public long ISN_HIGH_NODE { get; set; }
        public int IS_NODE { get; set; }
        public string CLASSIF_NAME { get; set; }
        public long? ISN_AR_DESCRIPT { get; set; }
        public ClassifEntity.KindEnum KIND { get; set; }
        public override string Key => ISN_NODE.ToString();
    }

    public class READ_PROT_Entity : EntityBase
    {
        public long REF_ISN { get; set; }
        public long USER_ISN { get; set; }
        public string TABLE_ID { get; set; }
        public override string Key => $"{REF_ISN}|{USER_ISN}|{TABLE_ID}";
    }

    public class READ_PROT_Ref(long refIsn, long userIsn, string tableId) : EntityRef<READ_PROT_Entity>("READ_PROT", $"{refIsn}|{userIsn}|{tableId}");
}

namespace Briraria.Delo96.Api.Entities.Helpers
{
    public static class Srch_Helper
    {
        public static List<AR_CATEGORY_Entity> ArCategories()
            => EntityHelper.Search<AR_CATEGORY_Entity>(new SearchArguments { Result = "AR_CATEGORY", OrderBy = "ISN_NODE ASC" });

        /// <summary>Puts the request's criteria and result kind into the search arguments.</summary>
        public static void SetSearchArguments(SRCH_REQUEST_Entity request, SearchArguments args, long userIsn)
        {
            if (request == null)
                return;
            args.Result = request.RESULT_KIND ?? request.SRCH_KIND_NAME;
            foreach (var desc in request.SRCH_REQ_DESC_List.Where(d => !string.IsNullOrEmpty(d.CRITERY_NAME)))
                args.Criteria[desc.CRITERY_NAME] = desc.VALUE;
        }
    }

    public static class EntityUpdateHelper
    {
        public static T CreateEmpty<T>() where T : EntityBase, new() => new();
    }
}
