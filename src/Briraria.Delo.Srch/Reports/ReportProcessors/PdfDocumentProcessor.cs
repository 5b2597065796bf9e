/*
 * Parses a document from a stream with Aspose.Words and writes it out as PDF.
 */
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Delo.Srch.Reports.ReportProcessors;

public sealed class PdfDocumentProcessor : DocumentProcessor
{
    /// <summary>
    /// Needs LoadDocument first, because only that method sets _document.
    /// </summary>
    public override void Save(Stream output)
    {
        _document.Save(output, Aspose.Words.SaveFormat.Pdf);
    }

    protected override Document CreateDocument(Stream input) 
        => new Document(input);

    protected override void SetLicense()
        => SetAsposeLicense.PdfLicense();
}
