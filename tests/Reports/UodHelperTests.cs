/*
 * Pins the text UodHelper shows for a criterion, built from its uod kind, display value and raw
 * value. The cases cover date periods and named dates, numeric ranges, plain values and flag
 * labels.
 */
using Briraria.Delo.Srch.Reports;

namespace Briraria.Delo.Srch.Tests.Reports;

public class UodHelperTests
{
    /// <summary>
    /// A colon splits critValue into start and end, and a null side is left out. An escaped colon
    /// stays in the text, and a leading caret gives the out-of-range wording.
    /// </summary>
    [Theory]
    [InlineData("date.hnd", "01.01.2024:31.01.2024", "c 01.01.2024 по 31.01.2024")]
    [InlineData("date.hnd", "null:31.01.2024", "по 31.01.2024")]
    [InlineData("date.hnd", "", "")]
    [InlineData("date.hnd", @"12\:00", "c 12:00 ")]
    [InlineData("date.not_in_range", "^01.01.2024:31.01.2024", "Вне диапазона дат c 01.01.2024 по 31.01.2024")]
    [InlineData("date.equal", "05.03.2024:05.03.2024", "05.03.2024")]
    [InlineData("date.n_today:5", "", "сегодня + 5 дней")]
    [InlineData("cur_week", "", "текущая неделя")]
    [InlineData("date.null", "", "пусто")]
    [InlineData("notnull", "", "не пусто")]
    public void DateCriteria(string dispValue, string critValue, string expected)
    {
        Assert.Equal(expected, UodHelper.DispValueToView("un_period_date_srch", dispValue, critValue));
    }

    /// <summary>
    /// The leading code in dispValue picks the wording and critValue supplies the numbers;
    /// "^null:3|8" with code 8 is shown as outside 4 to 7.
    /// </summary>
    [Theory]
    [InlineData("1:7", "7:7", "равно 7")]
    [InlineData("2:5", "6:null", "больше 5")]
    [InlineData("3:9", "null:8", "меньше 9")]
    [InlineData("4:", "3:null", "больше или равно 3")]
    [InlineData("6:", "1:10", "c 1 по 10")]
    [InlineData("8:", "^null:3|8", "вне диапазона c 4 по 7")]
    [InlineData("10:", "", "нет значения ")]
    public void NumberRangeCriteria(string dispValue, string critValue, string expected)
    {
        Assert.Equal(expected, UodHelper.DispValueToView("uod_em_rb", dispValue, critValue));
    }

    /// <summary>
    /// uod_num shows critValue, while uod_text shows the display value itself, turning "null" into
    /// "пусто" and keeping a null as null.
    /// </summary>
    [Fact]
    public void OtherUodsShowTheValueOrTheEmptyWords()
    {
        Assert.Equal("12", UodHelper.DispValueToView("uod_num", "ignored", "12"));
        Assert.Equal("пусто", UodHelper.DispValueToView("uod_text", "null", "x"));
        Assert.Equal("как есть", UodHelper.DispValueToView("uod_text", "как есть", "x"));
        Assert.Null(UodHelper.DispValueToView("uod_text", null, "x"));
    }

    [Fact]
    public void FlagCriteriaAreShownByTheirLabels()
    {
        // Labels pair with values by position; an unmatched value, a property without rb_data or a
        // kind other than un_flag falls back to the raw value.
        const string prop = "rb_data(Да;Нет)val(1;0)";
        Assert.Equal("Да", UodHelper.DispValueToViewByUod("un_flag", prop, "1"));
        Assert.Equal("Нет", UodHelper.DispValueToViewByUod("un_flag", prop, "0"));
        Assert.Equal("2", UodHelper.DispValueToViewByUod("un_flag", prop, "2"));
        Assert.Equal("1", UodHelper.DispValueToViewByUod("un_flag", "no_data", "1"));
        Assert.Equal("1", UodHelper.DispValueToViewByUod("uod_text", prop, "1"));
    }
}
