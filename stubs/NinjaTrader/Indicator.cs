// Stand-in for the NinjaTrader 8 host (NinjaTrader.NinjaScript.Indicators.Indicator): just what TAS_River_SR.cs uses.
// No engine feeds bars here: the real host sets the state, the bars and the chart, and calls the hooks.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.NinjaScript.Indicators
{
    /// <summary>
    /// Keeps an indicator's settings, plots, price series and drawn objects in memory, and
    /// recomputes EMA and SUM over the whole history on each call.
    /// </summary>
    public class Indicator
    {
        public Indicator()
        {
            Time = new Series<DateTime>(this, MaximumBarsLookBack.Infinite);
            Open = new Series<double>(this, MaximumBarsLookBack.Infinite);
            High = new Series<double>(this, MaximumBarsLookBack.Infinite);
            Low = new Series<double>(this, MaximumBarsLookBack.Infinite);
            Close = new Series<double>(this, MaximumBarsLookBack.Infinite);
            Volume = new Series<double>(this, MaximumBarsLookBack.Infinite);
            Plots = new List<Plot>();
            Values = new List<Series<double>>();
            PlotBrushes = new List<Series<Brush>>();
            DrawObjects = new List<DrawingTool>();
            UserControlCollection = new List<UIElement>();
        }

        public State State
        { get; set; }

        public string Name
        { get; set; }

        public string Description
        { get; set; }

        public Calculate Calculate
        { get; set; }

        public bool IsOverlay
        { get; set; }

        public bool DisplayInDataBox
        { get; set; }

        public bool DrawOnPricePanel
        { get; set; }

        public bool DrawHorizontalGridLines
        { get; set; }

        public bool DrawVerticalGridLines
        { get; set; }

        public bool PaintPriceMarkers
        { get; set; }

        public ScaleJustification ScaleJustification
        { get; set; }

        public int BarsRequiredToPlot
        { get; set; }

        public bool IsSuspendedWhileInactive
        { get; set; }

        public bool ArePlotsConfigurable
        { get; set; }

        public PrintTo PrintTo
        { get; set; }

        public List<Plot> Plots
        { get; private set; }

        public List<Series<double>> Values
        { get; private set; }

        public List<Series<Brush>> PlotBrushes
        { get; private set; }

        public Bars Bars
        { get; set; }

        public Instrument Instrument
        { get; set; }

        public Series<DateTime> Time
        { get; private set; }

        public Series<double> Open
        { get; private set; }

        public Series<double> High
        { get; private set; }

        public Series<double> Low
        { get; private set; }

        public Series<double> Close
        { get; private set; }

        public Series<double> Volume
        { get; private set; }

        public int CurrentBar
        { get; set; }

        public int BarsInProgress
        { get; set; }

        public bool IsFirstTickOfBar
        { get; set; }

        public List<DrawingTool> DrawObjects
        { get; private set; }

        public List<UIElement> UserControlCollection
        { get; private set; }

        public ChartControl ChartControl
        { get; set; }

        public SharpDX.Direct2D1.RenderTarget RenderTarget
        { get; set; }

        public bool IsInHitTest
        { get; set; }

        // The chart's thread where there is a chart.
        public Dispatcher Dispatcher
        {
            get { return ChartControl != null ? ChartControl.Dispatcher : Dispatcher.CurrentDispatcher; }
        }

        protected virtual void OnStateChange()
        {
        }

        protected virtual void OnBarUpdate()
        {
        }

        protected virtual void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
        }

        public virtual void OnRenderTargetChanged()
        {
        }

        public void AddPlot(Stroke stroke, PlotStyle plotStyle, string name)
        {
            Plots.Add(new Plot { Brush = stroke.Brush, DashStyleHelper = stroke.DashStyleHelper, Width = stroke.Width });
            Values.Add(new Series<double>(this, MaximumBarsLookBack.Infinite));
            PlotBrushes.Add(new Series<Brush>(this, MaximumBarsLookBack.Infinite));
        }

        public void AddPlot(Brush brush, string name)
        {
            AddPlot(new Stroke(brush, DashStyleHelper.Solid, 1), PlotStyle.Line, name);
        }

        /// <summary>
        /// Adds no series in this stub, unlike NinjaTrader, where this adds a secondary bars series
        /// that OnBarUpdate then sees under its own BarsInProgress.
        /// </summary>
        public void AddDataSeries(BarsPeriodType barsPeriodType, int barsPeriodValue)
        {
        }

        /// <summary>
        /// Writes to the console, whereas NinjaTrader sends Print output to its NinjaScript Output
        /// window.
        /// </summary>
        public void Print(object value)
        {
            Console.WriteLine(value);
        }

        /// <summary>
        /// Raises nothing in this stub, unlike NinjaTrader, which posts the alert to its Alerts
        /// window and can play the sound file.
        /// </summary>
        public void Alert(string id, Priority priority, string message, string soundLocation, int rearmSeconds, Brush backBrush, Brush foreBrush)
        {
        }

        /// <summary>
        /// Does nothing here, while NinjaTrader asks the chart to repaint.
        /// </summary>
        public void ForceRefresh()
        {
        }

        // Exponential moving average of the input up to the current bar, seeded with its first value.
        public Series<double> EMA(Series<double> input, int period)
        {
            var ema = new Series<double>(this, MaximumBarsLookBack.Infinite);
            double k = 2.0 / (period + 1);
            for (int i = 0; i <= CurrentBar; i++)
                ema.Set(CurrentBar - i, i == 0 ? input.GetValueAt(0) : ema.GetValueAt(i - 1) + k * (input.GetValueAt(i) - ema.GetValueAt(i - 1)));
            return ema;
        }

        // Sum of the input over the last period bars, or as many as there are.
        public Series<double> SUM(Series<double> input, int period)
        {
            var sum = new Series<double>(this, MaximumBarsLookBack.Infinite);
            for (int i = 0; i <= CurrentBar; i++)
                for (int j = Math.Max(0, i - period + 1); j <= i; j++)
                    sum.Set(CurrentBar - i, sum.GetValueAt(i) + input.GetValueAt(j));
            return sum;
        }

        public bool CrossAbove(Series<double> series1, Series<double> series2, int lookBackPeriod)
        {
            for (int barsAgo = 0; barsAgo < lookBackPeriod && barsAgo < CurrentBar; barsAgo++)
                if (series1[barsAgo + 1] <= series2[barsAgo + 1] && series1[barsAgo] > series2[barsAgo])
                    return true;
            return false;
        }

        public bool CrossBelow(Series<double> series1, Series<double> series2, int lookBackPeriod)
        {
            for (int barsAgo = 0; barsAgo < lookBackPeriod && barsAgo < CurrentBar; barsAgo++)
                if (series1[barsAgo + 1] >= series2[barsAgo + 1] && series1[barsAgo] < series2[barsAgo])
                    return true;
            return false;
        }

        public bool IsRising(Series<double> series)
        {
            return CurrentBar > 0 && series[0] > series[1];
        }

        public bool IsFalling(Series<double> series)
        {
            return CurrentBar > 0 && series[0] < series[1];
        }
    }
}
