// Stand-in for System.Windows.Forms.DataVisualization, whose Mono build is hollow: a Chart that
// paints the points of each series as a plain line, values read as percents (0..100).
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control
    {
        public SeriesCollection Series { get; }

        public Chart()
        {
            Series = new SeriesCollection(this);
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Only series with two or more points are drawn, as lines on a fixed 0..100 scale with
            // values clamped; the real Chart also plots a lone point and scales its axis to the
            // data.
            foreach (Series series in Series.Where(s => s.Points.Count > 1))
            {
                float step = (float)(Width - 1) / (series.Points.Count - 1);
                PointF[] line = series.Points
                    .Select((y, i) => new PointF(i * step, (float)((Height - 1) * (1 - Math.Min(100, Math.Max(0, y)) / 100))))
                    .ToArray();
                using (Pen pen = new Pen(Color.LimeGreen, 2))
                {
                    e.Graphics.DrawLines(pen, line);
                }
            }
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();

        public Series(string name)
        {
            Name = name;
        }
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly Control chart;

        internal SeriesCollection(Control chart)
        {
            this.chart = chart;
        }

        public Series this[string name]
        {
            get { return this.First(s => s.Name == name); }
        }

        protected override void InsertItem(int index, Series item)
        {
            item.Points.Chart = chart;
            base.InsertItem(index, item);
        }
    }

    public class DataPointCollection : Collection<double>
    {
        internal Control Chart;

        public void AddY(double yValue)
        {
            Add(yValue);
            Chart?.Invalidate();
        }
    }
}
