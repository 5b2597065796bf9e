namespace Briraria.Delo.Srch.Reports;

#nullable disable
/// <summary>
/// Критерии отчёта: УОДы его формы и параметры запроса
/// </summary>
public class CriteriesHelper
{
    /// <summary>
    /// Nullable checks are off in this file, so both properties may be null.
    /// </summary>
    public Uod[] Uods { get; set; }

    public SrchReqParams SrchParams { get; set; }
}
