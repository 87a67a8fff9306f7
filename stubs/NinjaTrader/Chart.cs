// Stand-in for the NinjaTrader 8 host (NinjaTrader.Gui.Chart): just what TAS_River_SR.cs uses.
// The real chart window, its tabs and its price and time scales belong to NinjaTrader.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NinjaTrader.Gui.Chart
{
    public enum ScaleJustification
    {
        Right
    }

    public class Chart : Window
    {
        public TabControl MainTabControl
        { get; set; }
    }

    public class ChartTab
    {
        public ChartControl ChartControl
        { get; set; }
    }

    public class ChartControlProperties
    {
        public Brush ChartText
        { get; set; }
    }

    public class ChartControl : Grid
    {
        public ChartControlProperties Properties
        { get; set; }

        public int GetXByTime(DateTime time)
        {
            throw new NotSupportedException("The NinjaTrader 8 chart lays out the time axis.");
        }
    }

    public class ChartScale
    {
        public int GetYByValue(double value)
        {
            throw new NotSupportedException("The NinjaTrader 8 chart lays out the price axis.");
        }
    }
}
