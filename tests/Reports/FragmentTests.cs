/*
 * Tests FragmentFluentBuilder and the ChartFragments constructor. In the builder, Add starts a run
 * and style calls change the latest run. Align and spacing change the current paragraph, and
 * NextParagraph closes that paragraph into a block. A global font set with UseGlobalFont is given
 * to runs until ClearGlobalFont. ChartFragments accepts series and category sequences only when
 * they are written inside braces.
 */
using Briraria.Delo.Srch.Reports.DocumentBuilders;
using Briraria.Delo.Srch.Reports.DocumentFragments;
using Briraria.Delo.Srch.Reports.Documents;
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Tests.Reports;

public class FragmentTests
{
    [Fact]
    public void FluentBuilderMakesParagraphsWithRunsFormatsAndGlobalFont()
    {
        var blocks = new FragmentFluentBuilder()
            .UseGlobalFont("Arial")
            .Add("Итого: ").Bold().FontSize(14)
            .Add("42").Italic().Underline().TextColor(AvailableColors.Red)
            .Align(AvailableParagraphAlignments.Right).SpaceBefore(6)
            .NextParagraph()
            .ClearGlobalFont()
            .Add("подпись").AllCaps().FontName("Courier")
            .SpaceAfter(3)
            .NextParagraph()
            .NextParagraph()
            .Build();

        // Three NextParagraph calls give only two blocks, because the trailing empty paragraphs
        // produce none.
        Assert.Equal(2, blocks.Count);
        var first = blocks[0];
        Assert.Equal(new[] { "Итого: ", "42" }, first.Runs.Select(r => r.Text));
        Assert.True(first.Runs[0].IsBold);
        // Italic was applied after Add("42"), so it lands on the second run and the first stays
        // upright.
        Assert.False(first.Runs[0].IsItalic);
        Assert.Equal(14, first.Runs[0].FontSize);
        // The global Arial reaches both runs of the first paragraph; it was cleared before the
        // second paragraph, whose run takes Courier from FontName.
        Assert.All(first.Runs, r => Assert.Equal("Arial", r.FontName));
        Assert.True(first.Runs[1].IsItalic && first.Runs[1].IsUnderline);
        Assert.Equal(AvailableColors.Red, first.Runs[1].TextColor);
        // Reset clears the run's formatting, so TextColor returns to null.
        first.Runs[1].Reset();
        Assert.Null(first.Runs[1].TextColor);
        Assert.Equal(AvailableParagraphAlignments.Right, first.Format.ParagraphAlignmet);
        Assert.Equal(6, first.Format.SpaceBefore);

        var second = blocks[1];
        Assert.True(second.Runs.Single().AllCaps);
        Assert.Equal("Courier", second.Runs.Single().FontName);
        Assert.Equal(3, second.Format.SpaceAfter);
        // Alignment is not carried over from the first paragraph; the second one keeps the default
        // Left.
        Assert.Equal(AvailableParagraphAlignments.Left, second.Format.ParagraphAlignmet);
    }

    [Fact]
    public void FluentBuilderRefusesStyleBeforeAddAndAfterANewParagraph()
    {
        // Style calls need a current run: there is none before the first Add, after NextParagraph
        // or after ClearStyle, and each of these throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new FragmentFluentBuilder().Bold());
        Assert.Throws<InvalidOperationException>(() => new FragmentFluentBuilder().FontSize(12));
        Assert.Throws<InvalidOperationException>(() => new FragmentFluentBuilder().Add("a").NextParagraph().Italic());
        Assert.Throws<InvalidOperationException>(() => new FragmentFluentBuilder().Add("a").ClearStyle().TextColor(AvailableColors.Blue));
    }

    [Fact]
    public void ChartRefusesSeriesOrCategoryOutsideBraces()
    {
        // Braced sequences such as "{1,2,3}" and "{a,b,c}" are accepted, and this overload also
        // takes a title.
        var good = new List<NSeriesFragments> { new() { NSeriesSequency = "{1,2,3}" } };
        var chart = new ChartFragments(good, "{a,b,c}", new TitleChartFragments("Динамика", isBold: true), AvailableChartTypes.Line, 1, 1, 10, 5);
        Assert.Equal("Динамика", chart.Title.TitleText);

        var bad = new List<NSeriesFragments> { new() { NSeriesSequency = "1,2,3" } };
        // An unbraced series is refused with a message naming NSeriesSequency, and an unbraced
        // category with one naming CategorySequency.
        var e = Assert.Throws<ArgumentException>(() => new ChartFragments(bad, "{a}", AvailableChartTypes.Bar, 1, 1, 2, 2));
        Assert.Contains("NSeriesSequency", e.Message);
        e = Assert.Throws<ArgumentException>(() => new ChartFragments(good, "a,b", AvailableChartTypes.Bar, new(), 1, 1, 2, 2));
        Assert.Contains("CategorySequency", e.Message);
        // An empty braced category list with a Pyramid chart is refused as well.
        Assert.Throws<ArgumentException>(() => new ChartFragments(good, "{}", AvailableChartTypes.Pyramid, 1, 1, 2, 2));
    }
}
