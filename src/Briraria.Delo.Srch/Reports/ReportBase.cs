/*
 * Carries the preparation callback and renderer that Report.Create injects into each new report.
 */
namespace Briraria.Delo.Srch.Reports;

public class ReportBase
{
    public Func<string, Task> Prepare { get; set; }

    public virtual Delo.Abstractions.Render.IRenderer Renderer { get; set; }
}
