/*
 * Exercises SrchViewFactory and ReadProtHelper. It covers which result control a view's kind gets
 * and how a registered control's own view becomes the kind's saved default. It also shows how a
 * kind's template libraries add templates to a consumer that writes to a TextWriter, and how
 * read-protection flags are answered one by one or from a preloaded batch. Each test first opens a
 * work context as user 1.
 */
using Briraria.Delo.Common;
using Briraria.Delo.DeloWebSrch;
using Briraria.Delo.Srch.Rz;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch.Tests.Srch;

public class ViewFactoryTests : IDisposable
{
    private readonly TestPlatform _platform = new();
    private SrchViewFactory Factory => _platform.Get<SrchViewFactory>();

    public void Dispose() => _platform.Dispose();

    public class Journal : SrchViewBaseControl
    {
        /// <summary>
        /// Kinds this control is registered under get no AR_DESCRIPT. templates.
        /// </summary>
        public override bool IsSkipAr => true;

        /// <summary>
        /// The view saved as journal's default when none exists: protected, with one № column.
        /// </summary>
        public override SRCH_VIEW_Entity[] ViewToRegs => new[]
        {
            new SRCH_VIEW_Entity
            {
                SRCH_KIND_NAME = "journal", PROTECTED = 1,
                SRCH_VIEW_DESC_List = { new SRCH_VIEW_DESC_Entity { BLOCK_ID = "docs.num", LABEL = "№" } }
            }
        };
    }

    public class Marks : RzLib
    {
        private object _row;

        public override void AddRowData(object row) => _row = row;

        public override Task ExecuteAsync()
        {
            // Writes the NUM of the row last given with a star, e.g. "*1-П".
            Consumer["mark"] = () => _tw.Write("*" + ((EntityBase)_row).GetValue("NUM"));
            return Task.CompletedTask;
        }
    }

    [Fact]
    public void ResultControlsComeFromTheKindOrTheView()
    {
        _platform.OpenAs(1);
        // One control under two kind names; the second name is the one checked for AR templates.
        Factory.RegisterBaseControl<Journal>("journal", "journal.noar");
        Assert.DoesNotContain(_platform.Get<TemplatesManager>().SupportedTemplates("journal.noar"), t => t.Name.StartsWith("AR_DESCRIPT."));

        Assert.IsType<Journal>(Factory.CreateResutControl(new SRCH_VIEW_Entity { SRCH_KIND_NAME = "journal" }));
        Assert.IsType<SrchViewBaseControl>(Factory.CreateResutControl(new SRCH_VIEW_Ref(120).Entity));
        var e = Assert.Throws<DeloException>(() => Factory.CreateResutControl(new SRCH_VIEW_Entity { SRCH_KIND_NAME = "unknown" }));
        Assert.Equal("Нереализованный результат поиска unknown", e.Message);
        Assert.Contains(Factory.GetTemplates(new SRCH_VIEW_Entity { SRCH_KIND_NAME = "journal" }), t => t.Name == "$TableB");
    }

    [Fact]
    public void DefaultViewsAreTheProtectedOnesOrRegisteredOnes()
    {
        _platform.OpenAs(1);
        // docs has protected view 100; journal has none until a control with ViewToRegs is
        // registered.
        Assert.Equal(100, Factory.DefaultSrchView("docs").ISN_VIEW);
        Assert.Null(Factory.DefaultSrchView("journal"));

        Factory.RegisterBaseControl<Journal>("journal");
        // The first call saves the control's view: view and column get ISNs above 500 with the
        // column linked to its view; the second call finds that view rather than saving another.
        var saved = Factory.DefaultSrchView("journal");
        Assert.True(saved.ISN_VIEW > 500);
        var desc = Assert.Single(saved.SRCH_VIEW_DESC_List);
        Assert.Equal(saved.ISN_VIEW, desc.ISN_VIEW);
        Assert.True(desc.ISN_VIEW_DESC > 500);
        Assert.False(saved.HasField("USER_VIEW"));
        Assert.Equal(saved.ISN_VIEW, Factory.DefaultSrchView("journal").ISN_VIEW);
    }

    [Fact]
    public void TemplateLibrariesAttachToAWriter()
    {
        _platform.OpenAs(1);
        Factory.RegisterLib<Marks>("docs");
        // FeLib comes first for every kind, registered libraries after it.
        Assert.Equal(new[] { typeof(FeLib).FullName, typeof(Marks).FullName }, Factory.LibsBySrchKindName("docs"));
        Assert.Equal(new[] { typeof(FeLib).FullName }, Factory.LibsBySrchKindName("other"));
        Assert.Same(typeof(TestPlatform).Assembly, Factory.LoadViewsDll(typeof(TestPlatform).Assembly));

        var consumer = new RzLibConsumer { SrchKindName = "docs" };
        foreach (var name in Factory.LibsBySrchKindName("docs"))
            Factory.GetView<RzLib>(name).AppendTemplates(consumer, "docs");
        var output = new StringWriter();
        consumer.Attach(output);
        // The first doc by ISN_DOC; the four renders write into output with no separators.
        consumer.AddRowData(EntityHelper.Search<EntityBase>(new SearchArguments { Result = "docs", OrderBy = "ISN_DOC" }).First());
        consumer.tmpls["docs.num"].Render();
        consumer.tmpls["docs.date"].Render();
        consumer.tmpls["mark"].Render();
        consumer.tmpls["any.upper"].Render();
        Assert.Equal("1-П02.11.2026*1-ПО ГРАФИКЕ <ОТПУСКОВ>", output.ToString());
        // An unknown view name throws.
        Assert.Throws<NotImplementedException>(() => Factory.GetView<RzLib>("Nothing"));
    }

    [Fact]
    public void ReadProtFlagsOneByOneOrPreloaded()
    {
        _platform.OpenAs(1);
        var helper = new ReadProtHelper(WorkContext.Current.User());
        // Doc 1 is read-protected for user 1, doc 2 is not, and a null ISN gives 0.
        Assert.Equal((1, 0, 0), (helper.GetReadProtFlag(1, "DOC"), helper.GetReadProtFlag(2, "DOC"), helper.GetReadProtFlag(null, "DOC")));

        helper.RegisterIsns("DOC", new long[] { 1, 2, 3 });
        Assert.Equal(1, helper.GetReadProtFlag(3, "DOC"));
        // This helper keeps answering 0 for doc 2 after the row is added; a new helper reads 1.
        _platform.Get<EntityStore>().Put(new READ_PROT_Entity { REF_ISN = 2, USER_ISN = 1, TABLE_ID = "DOC" });
        Assert.Equal(0, helper.GetReadProtFlag(2, "DOC"));
        Assert.Equal(1, new ReadProtHelper(WorkContext.Current.User()).GetReadProtFlag(2, "DOC"));
    }
}
