/*
 * Reports documents for the single criterion KIND. DebugRequest builds a search request from the
 * criteria and the request parameters. Fill opens the docs.xlsx template, searches "docs" of the
 * chosen kind ordered by DOC_DATE ascending, and writes each document's NUM, DOC_DATE and TITLE
 * into the first worksheet.
 */
using Briraria.Delo.Common;
using Briraria.Delo.Srch.Reports;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch.Example;

/// <summary>The example's file report: the documents of the kind its criteria form asks for, into Templates/docs.xlsx.</summary>
public class DocsReport : ProtoRepExcel, ICriteriesForm, IMount
{
    public Uod[] GetUods() => new[] { Uod("KIND", "Вид документа", "uod_text", "", "П", "Приказы") };

    public void AutoReg() => AutoReg("Документы по виду", 1);

    protected override void DebugRequest()
    {
        SrchParams.SrchRequest = new SRCH_REQUEST_Entity();
        // Only criteria of type UodWithVal enter the request, and a request parameter with the
        // same name overrides the criterion's own VALUE.
        foreach (var uod in GetUods().OfType<UodWithVal>())
            SrchParams.SrchRequest.SRCH_REQ_DESC_List.Add(new SRCH_REQ_DESC_Entity { CRITERY_NAME = uod.CRITERY_NAME, VALUE = GetRequestParam(uod.CRITERY_NAME) ?? uod.VALUE });
    }

    public override void Fill(string method)
    {
        LoadTemplate("docs.xlsx", "Документы.xlsx");
        var cells = eh.Workbook.Worksheets[0].Cells;
        var docs = EntityHelper.Search<EntityBase>(new SearchArguments { Result = "docs", OrderBy = "DOC_DATE ASC", Criteria = { ["KIND"] = GetCritValue("KIND") } });
        // Row 0 is never written; document i lands on row i + 1, so the first document fills row
        // 1, columns 0 to 2, and an empty result writes nothing.
        for (var i = 0; i < docs.Count; i++)
        {
            cells[i + 1, 0].PutValue(docs[i].GetValue("NUM"));
            cells[i + 1, 1].PutValue(docs[i].GetValue("DOC_DATE"));
            cells[i + 1, 2].PutValue(docs[i].GetValue("TITLE"));
        }
    }
}
