// Stand-in for the NinjaTrader 8 host (NinjaTrader.NinjaScript.DrawingTools): just what TAS_River_SR.cs uses.
// The real host draws these objects on the chart.
using System.Linq;
using System.Windows.Media;

namespace NinjaTrader.NinjaScript.DrawingTools
{
    public class DrawingTool
    {
        public string Tag
        { get; set; }

        public bool IsAttachedToNinjaScript
        { get; set; }

        public bool IsVisible
        { get; set; }
    }

    public class Region : DrawingTool
    {
    }

    public static class Draw
    {
        // Draws a region between two series, or takes back the one already drawn under the tag.
        public static Region Region(Indicators.Indicator owner, string tag, int startBarsAgo, int endBarsAgo, Series<double> series1, Series<double> series2, Brush outlineBrush, Brush areaBrush, int areaOpacity, int displacement)
        {
            Region region = owner.DrawObjects.OfType<Region>().FirstOrDefault(r => r.Tag == tag);
            if (region == null)
            {
                region = new Region { Tag = tag, IsAttachedToNinjaScript = true, IsVisible = true };
                owner.DrawObjects.Add(region);
            }
            return region;
        }
    }
}
