// Stand-in for Aspose.Cells.Charts: line, bar and pyramid charts of literal series ("{1,2,3}"), written
// into .xlsx through NPOI's charts when the workbook is saved (a pyramid is a 3-D bar chart of pyramid shape);
// .xls files keep no charts.
using System.Globalization;
using NPOI.OpenXmlFormats.Dml.Chart;
using NPOI.SS.UserModel.Charts;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.UserModel.Charts;

namespace Aspose.Cells.Charts
{
    /// <summary>
    /// This enum has only three chart types, where Aspose.Cells has many.
    /// </summary>
    public enum ChartType
    {
        Line,
        Bar,
        Pyramid,
    }

    public class TextOptions
    {
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public double Size { get; set; } = 10;
    }

    public class Title
    {
        public string Text { get; set; }
        public TextOptions TextOptions { get; } = new();
    }

    public class Line
    {
        public bool IsVisible { get; set; }
    }

    public class Axis
    {
        public Line MajorGridLines { get; } = new();
    }

    public class DataLabels
    {
        public bool ShowValue { get; set; }
    }

    public class Series
    {
        internal Series(string values)
        {
            Values = values;
        }

        internal string Values { get; }
        public string Name { get; set; }
        public DataLabels DataLabels { get; } = new();
    }

    public class SeriesCollection : IEnumerable<Series>
    {
        private readonly List<Series> _series = new();

        public string CategoryData { get; set; }

        public Series this[int index] => _series[index];

        /// <summary>
        /// isVertical and checkLabels are ignored, and the area is kept as text that is later read
        /// only as a literal list such as {1,2,3}. Aspose.Cells also takes cell ranges, but here a
        /// range like A1:A3 becomes one item that plots as 0.
        /// </summary>
        public int Add(string area, bool isVertical, bool checkLabels)
        {
            _series.Add(new Series(area));
            return _series.Count - 1;
        }

        public IEnumerator<Series> GetEnumerator() => _series.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Chart
    {
        internal Chart(ChartType type, int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
        {
            Type = type;
            Anchor = (upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn);
        }

        internal ChartType Type { get; }
        internal (int Row1, int Column1, int Row2, int Column2) Anchor { get; }
        internal bool Written { get; set; }

        public SeriesCollection NSeries { get; } = new();
        public Title Title { get; } = new();
        public Axis CategoryAxis { get; } = new();
    }

    public class ChartCollection
    {
        private readonly List<Chart> _charts = new();

        public int Count => _charts.Count;

        public Chart this[int index] => _charts[index];

        public int Add(ChartType type, int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
        {
            _charts.Add(new Chart(type, upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn));
            return _charts.Count - 1;
        }

        internal void WriteTo(XSSFSheet sheet)
        {
            // Each chart is written only once, so changes made to it after a save are left out of
            // later saves, whereas Aspose.Cells saves the chart as it stands each time.
            foreach (var model in _charts.Where(c => !c.Written))
            {
                var drawing = (XSSFDrawing)sheet.CreateDrawingPatriarch();
                var chart = (XSSFChart)drawing.CreateChart(drawing.CreateAnchor(0, 0, 0, 0, model.Anchor.Column1, model.Anchor.Row1, model.Anchor.Column2, model.Anchor.Row2));
                var bottom = chart.ChartAxisFactory.CreateCategoryAxis(AxisPosition.Bottom);
                var left = chart.ChartAxisFactory.CreateValueAxis(AxisPosition.Left);
                left.Crosses = AxisCrosses.AutoZero;
                var categories = DataSources.FromArray(Literal(model.NSeries.CategoryData));
                if (model.Type == ChartType.Line)
                {
                    var data = chart.ChartDataFactory.CreateLineChartData<string, double>();
                    foreach (var series in model.NSeries)
                        data.AddSeries(categories, DataSources.FromArray(Numbers(series.Values))).SetTitle(series.Name ?? "");
                    chart.Plot(data, bottom, left);
                }
                else
                {
                    var data = new XSSFBarChartData<string, double>();
                    foreach (var series in model.NSeries)
                        data.AddSeries(categories, DataSources.FromArray(Numbers(series.Values))).SetTitle(series.Name ?? "");
                    chart.Plot(data, bottom, left);
                }
                var plot = chart.GetCTChart().plotArea;
                if (model.Type == ChartType.Pyramid)
                {
                    var bar = plot.barChart.Single();
                    plot.barChart.Clear();
                    plot.bar3DChart = new List<CT_Bar3DChart>
                    {
                        new() { barDir = bar.barDir, grouping = bar.grouping, varyColors = bar.varyColors, ser = bar.ser, axId = bar.axId, shape = new CT_Shape { val = ST_Shape.pyramid } }
                    };
                }
                var labels = model.NSeries.ToList();
                var setLabels = (plot.lineChart ?? new()).SelectMany(c => c.ser).Select(ser => (Action<CT_DLbls>)(d => ser.dLbls = d))
                    .Concat((plot.barChart ?? new()).SelectMany(c => c.ser).Concat((plot.bar3DChart ?? new()).SelectMany(c => c.ser)).Select(ser => (Action<CT_DLbls>)(d => ser.dLbls = d)))
                    .ToList();
                for (var i = 0; i < setLabels.Count; i++)
                    setLabels[i](Labels(labels[i]));
                if (model.CategoryAxis.MajorGridLines.IsVisible)
                    plot.catAx.ForEach(a => a.majorGridlines = new CT_ChartLines());
                if (!string.IsNullOrEmpty(model.Title.Text))
                {
                    chart.SetTitle(model.Title.Text);
                    var run = chart.GetCTChart().title.tx.rich.p[0].r[0];
                    run.rPr ??= new NPOI.OpenXmlFormats.Dml.CT_TextCharacterProperties();
                    run.rPr.b = model.Title.TextOptions.IsBold;
                    run.rPr.i = model.Title.TextOptions.IsItalic;
                    run.rPr.sz = (int)(model.Title.TextOptions.Size * 100);
                }
                model.Written = true;
            }
        }

        private static CT_DLbls Labels(Series series) => series.DataLabels.ShowValue
            ? new CT_DLbls
            {
                showVal = new CT_Boolean { val = 1 }, showLegendKey = new CT_Boolean { val = 0 }, showCatName = new CT_Boolean { val = 0 },
                showSerName = new CT_Boolean { val = 0 }, showPercent = new CT_Boolean { val = 0 }, showBubbleSize = new CT_Boolean { val = 0 },
            }
            : null;

        /// <summary>The items of a literal list such as {a,b,c}.</summary>
        private static string[] Literal(string list)
            => (list ?? "").Trim().TrimStart('{').TrimEnd('}').Split(',').Select(s => s.Trim().Trim('"')).ToArray();

        private static double[] Numbers(string list)
            => Literal(list).Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0).ToArray();
    }
}
