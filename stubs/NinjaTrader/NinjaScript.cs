// Stand-in for the NinjaTrader 8 host (NinjaTrader.NinjaScript): just what TAS_River_SR.cs uses,
// so the indicator builds outside NinjaTrader. The real host loads the indicator and feeds it bars.
using System;
using System.Collections.Generic;

namespace NinjaTrader.NinjaScript
{
    public enum State
    {
        SetDefaults,
        Configure,
        DataLoaded,
        Realtime,
        Terminated
    }

    public enum Calculate
    {
        OnBarClose
    }

    public enum PlotStyle
    {
        Dot,
        Line
    }

    public enum PrintTo
    {
        OutputTab1
    }

    public enum Priority
    {
        High
    }

    public enum MaximumBarsLookBack
    {
        Infinite
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NinjaScriptPropertyAttribute : Attribute
    {
    }

    public static class Globals
    {
        public static string InstallDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }

    public class Plot
    {
        public System.Windows.Media.Brush Brush
        { get; set; }

        public Gui.DashStyleHelper DashStyleHelper
        { get; set; }

        public int Width
        { get; set; }
    }

    // One slot a bar of the owner, read by bars ago from the owner's CurrentBar; a slot never set holds default(T).
    public class Series<T>
    {
        private readonly List<T> values = new List<T>();
        private readonly Indicators.Indicator owner;

        public Series(Indicators.Indicator owner, MaximumBarsLookBack maximumBarsLookBack)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return owner.CurrentBar + 1; }
        }

        public T this[int barsAgo]
        {
            get { return GetValueAt(owner.CurrentBar - barsAgo); }
            set { Set(barsAgo, value); }
        }

        public T GetValueAt(int barIndex)
        {
            return barIndex < values.Count ? values[barIndex] : default(T);
        }

        public void Set(int barsAgo, T value)
        {
            int barIndex = owner.CurrentBar - barsAgo;
            while (values.Count <= barIndex)
                values.Add(default(T));
            values[barIndex] = value;
        }
    }
}

namespace NinjaTrader.Custom
{
    // The resources that the Display attributes name as their ResourceType.
    public class Resource
    {
    }
}
