/*
 * Instantiates a report type at runtime and wires it to a renderer, which also supplies the data
 * preparation step.
 */
namespace Briraria.Delo.Srch.Reports;

#nullable disable
public class Report<TSrchParams> : ProtoReport<Report<TSrchParams>, TSrchParams>
{
    public static ISrchProcessor Create(Delo.Abstractions.Render.IRenderer inst, Type t)
    {
        var instance = Activator.CreateInstance(t) as ReportBase;
        // The renderer must also implement IPrepareData; its PrepareAnswerData becomes the
        // report's Prepare callback.
        instance.Prepare = (inst as IPrepareData).PrepareAnswerData;
        instance.Renderer = inst;
        return instance as ISrchProcessor;
    }
}
