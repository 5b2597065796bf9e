/*
 * Builds display pieces for a search view: header column labels with their sort keys, and
 * per-field FE expression strings made from templates. A template comes from the TemplatesManager
 * resolved from the static service provider. For block ids prefixed "AR_DESCRIPT.", the template
 * is built here from a loaded AR_DESCRIPT entity instead. FillHeaderColumns walks the header
 * descriptors, resolves each one's template and hands it to BuildHeaderColumns. BuildHeaderColumns
 * appends one ColumnLabel per descriptor and expands '|'-separated sort keys into extended sort
 * options, marking the one that matches the active sort.
 */
using Briraria.Delo96.Api.Entities;
using Briraria.Delo.Abstractions.DI;
using Briraria.Delo.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Srch;

public class ColumnLabel
{
    public string Label { get; set; }
    public string OrderBy { get; set; }
    public List<ExtendedOrderBy> ExtendedOrderBy { get; set; }
}

public class ExtendedOrderBy
{
    public string Label { get; set; }
    public string OrderBy { get; set; }
    public bool CurrentSort { get; set; }
}

public class FeViewBuilder
{
    public void FillHeaderColumns(SRCH_VIEW_Entity view, List<ColumnLabel> headerColumns, string ssort = "")
    {
        // Only descriptors with ROW_NUM 0 form the header, and sorting by COLUMN_NUM keeps
        // headerColumns in column order.
        var listViewDesc = view.SRCH_VIEW_DESC_List.Where(vd => vd.ROW_NUM == 0).OrderBy(vd => vd.COLUMN_NUM);
        foreach (var viewDesc in listViewDesc)
        {
            // A descriptor whose template cannot be resolved adds no column, so headerColumns can
            // be shorter than the descriptor list.
            var template = GetTemplate(viewDesc.BLOCK_ID, view.SRCH_KIND_NAME);
            if (template != null)
                BuildHeaderColumns(view.SRCH_KIND_NAME, viewDesc, template, view.ORDERBY, ssort, headerColumns);
        }
    }

    // Формирует строку FE-выражения для определенного поля представления
    public string FeExp(SRCH_VIEW_DESC_Entity vd, string srchKindName)
    {
        var template = GetTemplate(vd.BLOCK_ID, srchKindName);
        if (template == null)
            return null;
        // Example: with PARAMS "x", SOURCE "S" and Body "B" the result is
        // "{=>{$vdParams={'x'}}{=>{S=>B}}}". Without PARAMS it is "{S=>B}". The extra "}}" closes
        // the two braces left open by the params prefix.
        var vdParams = ViewDescParams(vd);
        var vdParamsClose = vdParams != "" ? "}}" : "";
        return "{" + vdParams + template.SOURCE + "=>" + SkipTabulation(template.Body) + vdParamsClose + "}";
    }

    public string FeExpAndLabel(SRCH_VIEW_DESC_Entity vd, string srchKindName)
    {
        return null;
    }

    /// <summary>
    /// Returns an empty string when PARAMS is null or empty, and FeExp relies on that empty string
    /// to leave out its closing braces.
    /// </summary>
    protected string ViewDescParams(SRCH_VIEW_DESC_Entity vd)
    {
        if (!string.IsNullOrEmpty(vd.PARAMS))
            return "=>{$vdParams={'" + vd.PARAMS + "'}}{=>{";
        return "";
    }

    /// <summary>
    /// For the listed block ids, the source is surrounded by literal div segments. Every other id
    /// returns the source unchanged.
    /// </summary>
    string WrapInBlock(SRCH_VIEW_DESC_Entity svdEntity, string source)
    {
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

    /// <summary>
    /// Removes CRLF pairs and tabs so a multi-line template body fits into the single-line
    /// expression.
    /// </summary>
    protected string SkipTabulation(string s)
    {
        return s.Replace("\r\n", "").Replace("\t", "");
    }

    /// <summary>
    /// Resolved from the static provider on every access rather than held by the instance.
    /// </summary>
    TemplatesManager TemplatesManager => StaticServiceProvider.GetService<TemplatesManager>();

    public Template GetTemplate(string blockId, string srch_kind_name)
    {
        // Ids without the "AR_DESCRIPT." prefix go to the template manager. Prefixed ids get a
        // template built from the attribute descriptor.
        if (!blockId.StartsWith("AR_DESCRIPT."))
            return TemplatesManager.GetTemplate(blockId, srch_kind_name);

        //AR_DESCRIPT.123
        return GetTemplateForArDescript(blockId, srch_kind_name);
    }

    protected Template GetTemplateForArDescript(string blockId, string srch_kind_name)
    {
        // The prefix "AR_DESCRIPT." is 12 characters long, so "AR_DESCRIPT.123" loads descriptor
        // 123. A non-numeric suffix makes int.Parse throw a FormatException.
        var arDescript = EntityHelper.Load<AR_DESCRIPT_Entity>(new AR_DESCRIPT_Ref(int.Parse(blockId.Substring(12))));
        if (arDescript == null)
            return null;

        var template = new Template();
        template.Name = blockId;
        template.DesignerLabel = arDescript.UI_NAME;
        // The kind name is tested as a substring of this literal, so the project kinds listed
        // there read values from AR_PRJ_VALUE.
        if ("wsrch_prj;wfolder7;wfolder8;wfolder9,ufolder_prj".Contains(srch_kind_name))
        {
            // A sort key is set only for non-text attributes or text shorter than 8000. Its prefix
            // is "PRJ." except for wsrch_prj. API_NAME is quoted unless all its letters are
            // lowercase, so for wfolder7 "Amount" gives PRJ.AR_PRJ_VALUE."Amount" and "amount"
            // stays bare.
            if (arDescript.AR_TYPE != "text" || (arDescript.MAX_LEN != null && arDescript.MAX_LEN < 8000))
                template.OrderBy = (srch_kind_name == "wsrch_prj" ? "" : "PRJ.") + "AR_PRJ_VALUE." + (arDescript.API_NAME.Where(char.IsLetter).All(char.IsLower) ? arDescript.API_NAME : "\"" + arDescript.API_NAME + "\"");
            template.SOURCE = "Rc().AR_PRJ_VALUE_List.First().[\"" + arDescript.API_NAME.ToUpper() + "\"]";
        }
        else
        {
            // With OWNER "T" no OrderBy is set, so BuildHeaderColumns makes the column unsortable.
            if (arDescript.OWNER == "T")
                template.SOURCE = "ArRubric(" + arDescript.API_NAME.ToUpper() + ")";
            else
            {
                // Same rule as the project branch, with the prefix "" for wsrch_rc,
                // "RESOLUTION.DOC." for ufolder_item and "DOC." for every other kind.
                if (arDescript.AR_TYPE != "text" || (arDescript.MAX_LEN != null && arDescript.MAX_LEN < 8000))
                    template.OrderBy = (srch_kind_name == "wsrch_rc" ? "" : srch_kind_name == "ufolder_item" ? "RESOLUTION.DOC." : "DOC.") + "AR_RC_VALUE." + (arDescript.API_NAME.Where(char.IsLetter).All(char.IsLower) ? arDescript.API_NAME : "\"" + arDescript.API_NAME + "\"");
                template.SOURCE = "Rc().AR_RC_VALUE_List.First().[\"" + arDescript.API_NAME.ToUpper() + "\"]";
            }
        }

        // The body format follows AR_TYPE. Text and any unlisted type fall to the default body.
        switch (arDescript.AR_TYPE)
        {
            case "date":
                template.Body = "{:{$d}}";
                break;
            case "datetime":
                template.Body = "{:{$dt}}";
                break;
            case "decimal":
                template.Body = "{:g}";
                break;
            case "flag":
                template.Body = "{?1:да:нет}";
                break;
            default:
                template.Body = "{.}{br({', '})}";
                break;
        }
        return template;
    }

    protected void BuildHeaderColumns(string SrchKindName, SRCH_VIEW_DESC_Entity viewDesc, Template template, string viewOrderByKey, string ssort, List<ColumnLabel> headerColumns)
    {
        // With no sort key, the column keeps a null or empty OrderBy and has no extended options.
        if (string.IsNullOrEmpty(template.OrderBy))
        {
            headerColumns.Add(new ColumnLabel { Label = viewDesc.LABEL, OrderBy = template.OrderBy });
        }
        else
        {
            // The first '|'-separated key is the default sort. More than one key turns each into a
            // selectable option.
            var orderByKeys = template.OrderBy.Split('|');
            var headerColumn = new ColumnLabel { Label = viewDesc.LABEL, OrderBy = orderByKeys[0] };
            // An empty ssort or "-" falls back to the view's own ORDERBY.
            var currentSort = string.IsNullOrEmpty(ssort) || ssort == "-" ? viewOrderByKey : ssort;
            if (orderByKeys.Length > 1)
            {
                headerColumn.ExtendedOrderBy = new List<ExtendedOrderBy>();
                foreach (var orderByKey in orderByKeys)
                {
                    // Each key is resolved as a template id, and keys without a template are
                    // dropped from the options.
                    var t = GetTemplate(orderByKey, SrchKindName);
                    if (t != null)
                    {
                        var order = new ExtendedOrderBy { Label = t.DefaultColumnName, OrderBy = t.Name, CurrentSort = false };
                        // The match is by suffix. If several names match, each one is flagged
                        // CurrentSort and the last one sets headerColumn.OrderBy.
                        if (!string.IsNullOrEmpty(currentSort) && currentSort.EndsWith(t.Name))
                        {
                            headerColumn.OrderBy = t.Name;
                            order.CurrentSort = true;
                        }
                        headerColumn.ExtendedOrderBy.Add(order);
                    }
                }
            }
            headerColumns.Add(headerColumn);
        }
    }
}
