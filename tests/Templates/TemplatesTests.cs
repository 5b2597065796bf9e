/*
 * Checks TemplatesManager and TemplatesLibrary: libraries read from an embedded XML resource,
 * bodies taken from element text or a Body attribute, per-kind lists with groups and AR
 * categories, and the HtmlEncode and HtmlDecode format functions.
 */
using Briraria.Delo.Common;
using Briraria.Delo.Utils;

namespace Briraria.Delo.Srch.Tests.Templates;

public class TemplatesTests : IDisposable
{
    private readonly TestPlatform _platform = new();
    private TemplatesManager Manager => _platform.Get<TemplatesManager>();

    public void Dispose() => _platform.Dispose();

    public class NoResource : TemplatesLibrary;

    [Fact]
    public void LibrariesAreReadFromTheirResourcesWithTheirFunctions()
    {
        // A library without its resource fails with the resource name in the message.
        var e = Assert.Throws<DeloException>(() => Manager.RegisterLibrary(new NoResource()));
        Assert.Equal($"Не найдена сборка или ресурс '{typeof(NoResource).FullName}'.xml", e.Message);

        var library = new TestTemplates();
        var xml = new System.Xml.XmlDocument();
        // The first body comes from escaped element text, unescaped by the XML parser; the second
        // from the Body attribute.
        xml.LoadXml("<Templates><Template Name=\"a\" SOURCE=\"X\">&lt;b&gt;{.}&lt;/b&gt;</Template><Template Name=\"b\" Body=\"{.}\" /></Templates>");
        library.Read(xml);
        Assert.Equal(new[] { "<b>{.}</b>", "{.}" }, library.SupportedTemplates().Select(t => t.Body));
        var once = new TestTemplates();
        var twice = new TestTemplates();
        Manager.RegisterLibrary(once);
        // Naming TestTemplates' own resource again reads it a second time, doubling the templates.
        Manager.RegisterLibrary(twice, typeof(TestTemplates).FullName);
        Assert.Equal(2 * once.SupportedTemplates().Count(), twice.SupportedTemplates().Count());

        // HtmlEncode escapes the input; a quoted literal is written as is.
        Assert.Equal("&lt;a&gt; <a>", new FormatExpression("{HtmlEncode()} {'<a>'}").Eval("<a>", new DataScope()));
        Assert.Equal("<a>", new FormatExpression("{HtmlDecode()}").Eval("&lt;a&gt;", new DataScope()));
    }

    [Fact]
    public void SupportedTemplatesKeepGroupsKindsVariantsAndArCategories()
    {
        _platform.OpenAs(1);
        var docs = Manager.SupportedTemplates("docs").ToList();

        Assert.Contains(docs, t => t.Name == "$TableB" && t.Group == "-");
        Assert.Equal("<i>{.}</i>", Assert.Single(docs, t => t.Name == "docs.title").Body);
        Assert.DoesNotContain(docs, t => t.Name == "print.only");
        Assert.Equal("Общие", Assert.Single(docs, t => t.Name == "any.upper").Group);
        // Exactly one AR_DESCRIPT template comes for docs: AR_DESCRIPT.7, labelled Срок, in group
        // Реквизиты.
        var ar = Assert.Single(docs, t => t.Name.StartsWith("AR_DESCRIPT."));
        Assert.Equal(("AR_DESCRIPT.7", "Срок", "Реквизиты"), (ar.Name, ar.DesignerLabel, ar.Group));
        // The list is built once per kind and then reused.
        Assert.Same(Manager.SupportedTemplates("docs"), Manager.SupportedTemplates("docs"));

        Assert.Contains(Manager.SupportedTemplates("print"), t => t.Name == "print.only");
        TemplatesManager.RegisterSkipAr("docs.noar");
        Assert.DoesNotContain(Manager.SupportedTemplates("docs.noar"), t => t.Name.StartsWith("AR_DESCRIPT."));

        // GetTemplate finds docs.num, but neither any.upper, though that is in the docs list, nor
        // print.only.
        Assert.Equal("NUM", Manager.GetTemplate("docs.num", "docs").SOURCE);
        Assert.Null(Manager.GetTemplate("any.upper", "docs"));
        Assert.Null(Manager.GetTemplate("print.only", "docs"));
    }
}
