/*
 * Excel-report variant that loads an embedded workbook template into a CellsHelper and answers
 * with the saved workbook. PrepareAnswerData fills the data, then runs the text template into a
 * StringWriter whose output is not sent.
 */
namespace Briraria.Delo.Srch.Reports;

#nullable disable
public class ProtoRepExcel : ProtoRep
{
    public CellsHelper eh;
    public void LoadTemplate(string resource, string resultFileName)
    {
        var fileAnswer = new FileAnswer(resultFileName);
        Answer = fileAnswer;
        var assembly = GetType().Assembly;
        eh = new CellsHelper();
        using(var templateStream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Templates." + resource))
        {
            eh.NewCellWB(templateStream);
        }
        // The workbook is written only when the file answer saves its output, after filling.
        fileAnswer.SaveOutput = output => eh.Save(output);
    }

    public override Task PrepareAnswerData(string method)
    {
        // Criteries must be set, so subclasses need ICriteriesForm; DebugRequest is a hook for
        // runs with no stored request.
        if (Criteries.SrchParams.SrchRequest == null)
            DebugRequest();
        Fill(method);
        // The response is the workbook file, so template text is written to a local StringWriter,
        // not the response.
        using (_tw = new StringWriter())
            return ExecuteAsync();
    }

    protected virtual void DebugRequest()
    {
    }
}
