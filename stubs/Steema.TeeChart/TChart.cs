// Stand-in for the TeeChart charting library (no registry serves it here): only the members the
// program calls, drawing its line series plainly (points joined, a title and a legend).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Steema.TeeChart
{
    public class ChartFont
    {
        public int Size = 10;
    }

    public class Header
    {
        public string Text = "";
        public ChartFont Font = new ChartFont();
    }

    public class Legend
    {
        public bool Visible = true;
        /// <summary>
        /// The stub stores CheckBoxes but OnPaint never reads it, so no check boxes are drawn. In
        /// TeeChart this setting puts a check box beside each legend entry for showing or hiding
        /// its series.
        /// </summary>
        public bool CheckBoxes;
        public ChartFont Font = new ChartFont();
    }

    public class SeriesCollection : List<Styles.Line>
    {
        private readonly Control Owner;

        public SeriesCollection(Control owner)
        {
            Owner = owner;
        }

        public new void Add(Styles.Line line)
        {
            base.Add(line);
            Owner.Invalidate();
        }

        public void RemoveAllSeries()
        {
            Clear();
            Owner.Invalidate();
        }
    }

    public class TChart : Control
    {
        private static readonly Color[] PaletteColors = { Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple, Color.Brown, Color.Teal, Color.Magenta };
        public Header Header = new Header();
        public Legend Legend = new Legend();
        public SeriesCollection Series;

        public TChart()
        {
            Series = new SeriesCollection(this);
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (Font fntHeader = new Font(Font.FontFamily, Header.Font.Size))
            using (Font fntLegend = new Font(Font.FontFamily, Legend.Font.Size))
            {
                g.DrawString(Header.Text, fntHeader, Brushes.Black, 4, 2);
                int i32LegendWidth = (Legend.Visible && Series.Count > 0) ? 200 : 0;
                Rectangle rcPlot = new Rectangle(40, fntHeader.Height + 8, Math.Max(1, Width - 50 - i32LegendWidth), Math.Max(1, Height - fntHeader.Height - 30));
                g.DrawRectangle(Pens.Gray, rcPlot);
                List<PointF> lsAll = new List<PointF>();
                foreach (Styles.Line line in Series)
                {
                    lsAll.AddRange(line.Points);
                }
                if (lsAll.Count == 0)
                {
                    return;
                }
                float fMinX = float.MaxValue, fMaxX = float.MinValue, fMinY = float.MaxValue, fMaxY = float.MinValue;
                foreach (PointF pt in lsAll)
                {
                    fMinX = Math.Min(fMinX, pt.X); fMaxX = Math.Max(fMaxX, pt.X);
                    fMinY = Math.Min(fMinY, pt.Y); fMaxY = Math.Max(fMaxY, pt.Y);
                }
                float fSpanX = Math.Max(1e-6f, fMaxX - fMinX), fSpanY = Math.Max(1e-6f, fMaxY - fMinY);
                g.DrawString(fMaxY.ToString("0.#"), Font, Brushes.Black, 0, rcPlot.Top);
                g.DrawString(fMinY.ToString("0.#"), Font, Brushes.Black, 0, rcPlot.Bottom - Font.Height);
                g.DrawString(fMinX.ToString("0.#"), Font, Brushes.Black, rcPlot.Left, rcPlot.Bottom + 2);
                g.DrawString(fMaxX.ToString("0.#"), Font, Brushes.Black, rcPlot.Right - 30, rcPlot.Bottom + 2);
                for (int i = 0; i < Series.Count; i++)
                {
                    Color clrLine = PaletteColors[i % PaletteColors.Length];
                    List<PointF> lsScreen = new List<PointF>();
                    foreach (PointF pt in Series[i].Points)
                    {
                        lsScreen.Add(new PointF(rcPlot.Left + (pt.X - fMinX) / fSpanX * rcPlot.Width, rcPlot.Bottom - (pt.Y - fMinY) / fSpanY * rcPlot.Height));
                    }
                    using (Pen penLine = new Pen(clrLine))
                    {
                        if (lsScreen.Count > 1)
                        {
                            g.DrawLines(penLine, lsScreen.ToArray());
                        }
                    }
                    if (i32LegendWidth > 0)
                    {
                        int i32Y = rcPlot.Top + i * (fntLegend.Height + 2);
                        using (SolidBrush brLegend = new SolidBrush(clrLine))
                        {
                            g.FillRectangle(brLegend, rcPlot.Right + 6, i32Y + 4, 10, 10);
                        }
                        g.DrawString(Series[i].Title, fntLegend, Brushes.Black, rcPlot.Right + 20, i32Y);
                    }
                }
            }
        }
    }

    namespace Styles
    {
        public class Line
        {
            public string Title = "";
            public List<PointF> Points = new List<PointF>();

            public void Add(double x, double y)
            {
                Points.Add(new PointF((float)x, (float)y));
            }
        }
    }

    namespace Tools
    {
        /// <summary>
        /// An empty class here. In TeeChart, LegendScrollBar is a chart tool that scrolls a legend
        /// too long to show; this one adds nothing to the chart.
        /// </summary>
        public class LegendScrollBar
        {
        }
    }

    namespace Drawing
    {
    }
}
