/*
 * Parses an Excel workbook from a stream with Aspose.Cells and writes it back out as XLSX.
 */
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Delo.Srch.Reports.ReportProcessors;

public sealed class ExcelDocumentProcessor : DocumentProcessor
{
    /// <summary>
    /// Needs LoadExcelDocument first, because LoadDocument never sets _workbook.
    /// </summary>
    public override void Save(Stream output)
    {
        _workbook.Save(output, Aspose.Cells.SaveFormat.Xlsx);
    }

    protected override Workbook CreateExcelDocument(Stream input)
        => new Workbook(input);

    protected override void SetLicense()
        => SetAsposeLicense.CellsLicense();
}
