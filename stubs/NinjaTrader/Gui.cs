// Stand-in for the NinjaTrader 8 host (NinjaTrader.Gui and NinjaTrader.Gui.Tools): just what TAS_River_SR.cs uses.
using System;
using System.Windows.Media;
using SharpDX.Mathematics.Interop;

namespace NinjaTrader.Gui
{
    public enum DashStyleHelper
    {
        Dash,
        Solid
    }

    public class Stroke
    {
        public Stroke(Brush brush, DashStyleHelper dashStyleHelper, int width)
        {
            Brush = brush;
            DashStyleHelper = dashStyleHelper;
            Width = width;
        }

        public Brush Brush
        { get; private set; }

        public DashStyleHelper DashStyleHelper
        { get; private set; }

        public int Width
        { get; private set; }
    }

    // Brush properties are saved in the workspace as strings.
    public static class Serialize
    {
        public static string BrushToString(Brush brush)
        {
            return new BrushConverter().ConvertToInvariantString(brush);
        }

        public static Brush StringToBrush(string value)
        {
            return (Brush)new BrushConverter().ConvertFromInvariantString(value);
        }
    }

    public static class DxExtensions
    {
        // A WPF solid colour brush as the Direct2D brush that draws with it.
        public static SharpDX.Direct2D1.Brush ToDxBrush(this Brush brush, SharpDX.Direct2D1.RenderTarget renderTarget)
        {
            // Only a SolidColorBrush converts in this stub, and any other WPF brush throws
            // InvalidCastException here, while NinjaTrader's ToDxBrush also converts linear and
            // radial gradient brushes.
            Color c = ((SolidColorBrush)brush).Color;
            var dxBrush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, new RawColor4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f));
            dxBrush.Opacity = (float)brush.Opacity;
            return dxBrush;
        }
    }
}

namespace NinjaTrader.Gui.Tools
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyEditorAttribute : Attribute
    {
        public PropertyEditorAttribute(string editorKey)
        {
        }

        public string Filter
        { get; set; }
    }
}
