namespace Briraria.Delo.Srch.Reports;

#nullable disable
/// <summary>
/// Книга Excel отчёта: создаётся из шаблона и сохраняется в поток ответа
/// </summary>
public class CellsHelper
{
    public Workbook Workbook { get; private set; }

    public void NewCellWB(Stream template)
    {
        Workbook = new Workbook(template);
    }

    public void Save(Stream output)
    {
        Workbook.Save(output, Aspose.Cells.SaveFormat.Xlsx);
    }
}
