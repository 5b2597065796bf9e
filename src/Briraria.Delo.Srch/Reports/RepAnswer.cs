/*
 * Report that answers with a file built from an embedded template. LoadTemplate picks a document
 * processor by the result file's extension, loads the template into it and installs a FileAnswer
 * whose SaveOutput writes the processor's document. Document and Book expose the loaded content
 * for filling, so LoadTemplate must run before either is read.
 */
using Briraria.Delo.Srch.Reports.ReportProcessors;

namespace Briraria.Delo.Srch.Reports;

#nullable disable
public class RepAnswer : ProtoRep
{
    private DocumentProcessor _documentProcessor;

    public Document Document => _documentProcessor.Document;
    public Workbook Book => _documentProcessor.Workbook;

    public void LoadTemplate(string resource, string resultFileName)
    {
        var fileAnswer = new FileAnswer(resultFileName);
        Answer = fileAnswer;
        var assembly = GetType().Assembly;
        // The processor has to exist before LoadDocument, which calls into it; an unknown
        // extension throws here, before any resource is opened.
        _documentProcessor = GetDocumentProcessor(resultFileName);
        // Templates are looked up as "<assembly name>.Templates.<resource>".
        using (var templateStream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Templates." + resource))
            LoadDocument(templateStream, resultFileName);
        fileAnswer.SaveOutput = output => _documentProcessor.Save(output);
    }

    private DocumentProcessor GetDocumentProcessor(string resultFileName)
    {
        string extension = GetFileExtension(resultFileName);

        return extension switch
        {
            ".docx" => new WordDocumentProcessor(),
            ".pdf" => new PdfDocumentProcessor(),
            ".xlsx" => new ExcelDocumentProcessor(),
            _ => throw new ArgumentException("Не найден формат файла.")
        };
    }

    private void LoadDocument(Stream input, string file)
    {
        string extension = GetFileExtension(file);
        if (string.IsNullOrEmpty(extension))
            throw new ArgumentException("Не найден формат файла.");

        // Workbooks go through LoadExcelDocument; .docx and .pdf share LoadDocument.
        if (extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
            _documentProcessor.LoadExcelDocument(input);
        else
            _documentProcessor.LoadDocument(input);
    }

    /// <summary>
    /// Lowercasing lets ".DOCX" match the switch cases; a name with no extension yields an empty
    /// string.
    /// </summary>
    private string GetFileExtension(string file) => Path.GetExtension(file)?.ToLower();
}
