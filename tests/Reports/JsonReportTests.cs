/*
 * Writes records into one temporary JSON report file under several keys with JsonReportWriter,
 * then reads each key back with JsonReportReader. Batches, parameter objects and lists can carry
 * optional kind and items names, and the reader must be given the same names. The test also pins
 * what absent keys return.
 */
using Briraria.Delo.Srch.Reports.ReportJson;

namespace Briraria.Delo.Srch.Tests.Reports;

public class JsonReportTests
{
    public record Person(string Name, int Age);

    [Fact]
    public void RowsAndParametersWrittenUnderSeveralKeysAreReadBack()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        try
        {
            var writer = new JsonReportWriter(path);
            writer.WriteBatchToJson(new[] { new Person("Анна", 30), new Person("Иван", 41) }, "people");
            writer.WriteBatchToJson(new[] { new Person("Олег", 25) }, "others", "Kind", "Items");
            writer.WriteParamsToJson(new Person("Автор", 50), "author");
            writer.WriteParamsToJson(new[] { new Person("Глава", 60) }, "heads", "Kind", "Items");
            writer.WriteList("list", new List<Person> { new("Пётр", 33) });

            var reader = new JsonReportReader(path);
            Assert.Equal(new[] { "Анна", "Иван" }, reader.ReadBatch<Person>("people").Select(p => p.Name));
            Assert.Equal(25, reader.ReadBatch<Person>("others", "Kind", "Items").Single().Age);
            Assert.Equal("Глава", reader.ReadList<Person>("heads", "Kind", "Items").Single().Name);
            Assert.Equal("Пётр", reader.ReadList<Person>("list").Single().Name);
            Assert.Equal(new Person("Автор", 50), reader.GetValue<Person>("author", "Type"));

            Assert.Empty(reader.ReadBatch<Person>("missing"));
            Assert.Empty(reader.ReadList<Person>("missing"));
            Assert.Null(reader.GetValue<Person>("missing", "Type"));
            // The "others" batch was written with the "Kind"/"Items" names, so reading it without
            // them returns an empty batch rather than its row.
            Assert.Empty(reader.ReadBatch<Person>("others"));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
