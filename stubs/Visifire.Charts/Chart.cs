/*
 * Stand-in for the Visifire.Charts library, which no package registry serves. It is no chart
 * renderer: it holds only the members RenreNorExpress's WinCompletionSummary sets, and Chart, a
 * WPF element, shows its titles and each data point plainly as a row of axis label, value and
 * label (with the tool tip), one row per point.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Visifire.Charts
{
    public enum AxisTypes
    {
        Primary,
        Secondary
    }

    public enum RenderAs
    {
        Bar
    }

    public enum LabelStyles
    {
        OutSide
    }

    public class Title
    {
        public string Text { get; set; }
        public FontWeight FontWeight { get; set; }
    }

    public class Axis
    {
        public string Title { get; set; }
        public FontWeight TitleFontWeight { get; set; }
        public double? AxisMinimum { get; set; }
        public double? AxisMaximum { get; set; }
        public AxisTypes AxisType { get; set; }
    }

    public class PlotArea
    {
        public bool IsHitTestVisible { get; set; } = true;
    }

    public class DataPoint
    {
        public bool IsHitTestVisible { get; set; } = true;
        public double YValue { get; set; }
        public string ToolTipText { get; set; }
        public string LegendText { get; set; }
        public string AxisXLabel { get; set; }
        public string LabelText { get; set; }
        public LabelStyles LabelStyle { get; set; }
        public bool LabelEnabled { get; set; }
        public Brush LabelBackground { get; set; }
    }

    public class DataSeries
    {
        public RenderAs RenderAs { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public List<DataPoint> DataPoints { get; } = new List<DataPoint>();
    }

    public class Chart : ContentControl
    {
        private const double LabelWidth = 150;

        public bool ScrollingEnabled { get; set; }
        public bool Watermark { get; set; }
        public bool AnimationEnabled { get; set; }
        public List<Title> Titles { get; } = new List<Title>();
        public List<Axis> AxesX { get; } = new List<Axis>();
        public List<Axis> AxesY { get; } = new List<Axis>();
        public PlotArea PlotArea { get; } = new PlotArea();
        public List<DataSeries> Series { get; } = new List<DataSeries>();

        public Chart()
        {
            // The caller fills the chart after placing it, so its rows are made when it is shown.
            this.Loaded += delegate { this.Content = this.BuildRows(); };
        }

        private StackPanel BuildRows()
        {
            var rows = new StackPanel();
            foreach (var title in this.Titles)
            {
                rows.Children.Add(new TextBlock { Text = title.Text, FontWeight = title.FontWeight, HorizontalAlignment = HorizontalAlignment.Center });
            }
            if (this.AxesX.Count > 0 && this.AxesY.Count > 0)
            {
                var header = new StackPanel { Orientation = Orientation.Horizontal };
                header.Children.Add(new TextBlock { Text = this.AxesX[0].Title, FontWeight = this.AxesX[0].TitleFontWeight, Width = LabelWidth });
                header.Children.Add(new TextBlock { Text = this.AxesY[0].Title, FontWeight = this.AxesY[0].TitleFontWeight });
                rows.Children.Add(header);
            }
            foreach (var series in this.Series)
            {
                // A bar chart draws its first point at the bottom, so the rows run from the last point.
                for (int i = series.DataPoints.Count - 1; i >= 0; i--)
                {
                    var point = series.DataPoints[i];
                    var row = new StackPanel { Orientation = Orientation.Horizontal, IsHitTestVisible = point.IsHitTestVisible && series.IsHitTestVisible && this.PlotArea.IsHitTestVisible, ToolTip = point.ToolTipText };
                    row.Children.Add(new TextBlock { Text = point.AxisXLabel ?? point.LegendText, Width = LabelWidth });
                    row.Children.Add(new TextBlock { Text = point.YValue.ToString(CultureInfo.CurrentCulture) });
                    if (point.LabelEnabled)
                    {
                        row.Children.Add(new TextBlock { Text = point.LabelText, Background = point.LabelBackground });
                    }
                    rows.Children.Add(row);
                }
            }
            return rows;
        }
    }
}
