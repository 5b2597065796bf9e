/*
 * Wraps a callback that writes a file as a downloadable result. The constructor picks a
 * Content-Type from the file name's extension and sets status 200 with an attachment
 * Content-Disposition. Render later runs SaveOutput on the writer's stream.
 */
using Briraria.Delo.Abstractions.Http;

namespace Briraria.Delo.Srch.Reports;

#nullable disable
/// <summary>
/// Ответ-файл: SaveOutput пишет файл в поток ответа, заголовки отдают его на скачивание под именем файла
/// </summary>
public class FileAnswer : IResult
{
    public FileAnswer(string fileName)
    {
        FileName = fileName;
        // The extension is lowered first, so "Report.XLSX" still gets the spreadsheet type; a
        // missing, empty or unknown extension gets application/octet-stream.
        var contentType = Path.GetExtension(fileName)?.ToLower() switch
        {
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".pdf" => "application/pdf",
            _ => "application/octet-stream"
        };
        ResultHeaders = new ResponseHeaders { StatusCode = 200, ContentType = contentType };
        ResultHeaders.Headers["Content-Disposition"] = $"attachment; filename=\"{fileName}\"";
    }

    public string FileName { get; }

    public Action<Stream> SaveOutput { get; set; }

    public ResponseHeaders ResultHeaders { get; }

    IResponseHeaders IResult.ResultHeaders => ResultHeaders;

    public Task Render(IPumpWriter rw)
    {
        // SaveOutput must be set before Render, which runs it synchronously and returns an already
        // completed task.
        SaveOutput(rw.Stream);
        return Task.CompletedTask;
    }
}
