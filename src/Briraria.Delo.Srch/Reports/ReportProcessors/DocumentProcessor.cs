/*
 * Base for format processors: a Load method applies the Aspose license and builds a Words document
 * or Cells workbook from a stream, which subclasses then write out with Save.
 */
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Delo.Srch.Reports.ReportProcessors;

public abstract class DocumentProcessor
{
    protected Document _document;
    protected Workbook _workbook;

    protected abstract void SetLicense();

    public abstract void Save(Stream output);

    public void LoadDocument(Stream input)
    {
        SetAsposeLicense.WordsLicense();
        _document = CreateDocument(input);
    }

    public void LoadExcelDocument(Stream input)
    {
        SetAsposeLicense.CellsLicense();
        _workbook = CreateExcelDocument(input);
    }

    /// <summary>
    /// The base versions ignore the input and return an empty workbook or document; subclasses
    /// override one to parse the stream.
    /// </summary>
    protected virtual Workbook CreateExcelDocument(Stream input)
        => new();

    protected virtual Document CreateDocument(Stream input)
        => new();

    /// <summary>
    /// Each stays null until its matching Load method has run.
    /// </summary>
    public Document Document => _document;
    public Workbook Workbook => _workbook;
}
