/*
 * Parses a document from a stream with Aspose.Words and writes it out as DOCX.
 */
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Delo.Srch.Reports.ReportProcessors;

public sealed class WordDocumentProcessor : DocumentProcessor
{
    /// <summary>
    /// The output is DOCX whatever format the loaded input was.
    /// </summary>
    public override void Save(Stream output)
    {
        _document.Save(output, Aspose.Words.SaveFormat.Docx);
    }

    protected override Document CreateDocument(Stream input)
        => new(input);

    protected override void SetLicense()
        => SetAsposeLicense.WordsLicense();
}
