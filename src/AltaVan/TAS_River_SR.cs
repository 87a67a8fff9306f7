/*
 * Computes a volume profile (value area high, value area low and point of control), a
 * volume-weighted average price with three deviation bands on each side, and value-area entry and
 * breakout alerts for a NinjaTrader chart. A one-tick secondary series feeds every trade into a
 * session or rolling VolProfile and into running VWAP sums. Each primary bar then reads those
 * accumulators, writes the ten plots, colours them and draws the value-area fill. A native library
 * is initialised in DataLoaded and sent each bar first, and the analysis runs only after that call
 * has succeeded. OnRender can draw the profiles as horizontal bars, and a button strip built when
 * the chart turns realtime toggles displays and alerts by flipping the same properties that
 * OnBarUpdate reads.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript.DrawingTools;
using System.Collections.Generic;
using System.Linq;
using Brush = SharpDX.Direct2D1.Brush;
using SharpDX;
using NinjaTrader.Gui.Tools;

#endregion

//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators
{
    /// <summary>
    /// Indicator whose state is shared across its handlers. OnBarUpdate fills the profiles and
    /// series, OnRender reads volProfiles, and the button handlers rewrite plot brushes from the
    /// saved per-bar brush series. Plot indexes are fixed by the AddPlot order in SetDefaults and
    /// are used by number throughout.
    /// </summary>
    public class EvviBex : Indicator
    {
        private int scannerLevels;
        protected SessionIterator sessItr;
        /// <summary>
        /// Profiles that OnRender draws. In session mode a new entry is added at each session
        /// start. In rolling mode only the single profile created on bar 0 is ever added.
        /// </summary>
        protected List<VolProfile> volProfiles;
        /// <summary>
        /// Profile that receives every tick and whose value area and POC feed plots 0 to 2. In
        /// rolling mode it spans the whole run and is trimmed bar by bar to the last Period bars.
        /// </summary>
        protected VolProfile curSesVolProfile;
        /// <summary>
        /// Trades of the current primary bar only, filled just in rolling mode so that this bar's
        /// volume can be subtracted from the rolling profile once it falls Period bars back.
        /// </summary>
        protected VolProfile curBarVolProfile;
        /// <summary>
        /// Raw value-area high before EMA smoothing. The EMA calls need a Series input, so the raw
        /// values are kept here rather than in locals.
        /// </summary>
        private Series<double> vaHigh;
        private Series<double> vpPoc;
        private Series<double> vaLow;
        /// <summary>
        /// Slope colour chosen for each bar's HVA and LVA, kept even while the plots are hidden so
        /// the ValueArea button can copy the colours back into PlotBrushes when it shows the plots
        /// again.
        /// </summary>
        private Series<System.Windows.Media.Brush> vahBrushes;
        private Series<System.Windows.Media.Brush> valBrushes;
        /// <summary>
        /// Running tick volume and price-times-volume for the bar being built. They are copied into
        /// barVwapVol and barVwapDollars on the primary update and then reset to zero.
        /// </summary>
        protected double curBarVwapVol;
        protected double curBarVwapDollars;
        /// <summary>
        /// Per-bar VolProfile objects indexed by bars ago. The slot Period bars back is subtracted
        /// from the rolling profile, cleared and set to null.
        /// </summary>
        private Series<VolProfile> barVpSeries;
        /// <summary>
        /// Per bar, the square of the larger distance from the bar's high or low to the VWAP.
        /// Averaged over a window, its square root gives the band width.
        /// </summary>
        private Series<double> barVwapCloseDiff;
        private Series<double> barVwapDollars;
        private Series<double> barVwapVol;
        private Series<System.Windows.Media.Brush> vwapBrushes;

        /// <summary>
        /// Maximum drawn profile width, as a percent of the pixel span between a profile's Start
        /// and End times.
        /// </summary>
        protected int sessionWidth;
        /// <summary>
        /// Profile bar opacity in percent. OnRender and OnRenderTargetChanged divide it by 100, so
        /// 50 gives 0.5.
        /// </summary>
        private double alpha;
        /// <summary>
        /// CurrentBar of the last value-area entry alert, or -1 when none has fired. It stops a
        /// second entry alert on the same bar.
        /// </summary>
        private int vaEntryAlertBar;

        // DEBUG
        bool PrintDebug = false;

        /// <summary>
        /// Direct2D brushes rebuilt for each new render target in OnRenderTargetChanged.
        /// </summary>
        private Brush barBrushDx;
        private Brush vaBrushDx;

        #region PROPERTIES
        #region VP Value Area

        [NinjaScriptProperty]
        [Display(Name = "Enable Value Area Display", Description = "Show-Hide Value Area Display", Order = 1, GroupName = "VP Value Area")]
        public bool ShowValueArea
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Value Area Range(%)", Description = "Volume Profile Value Area as a percent of total volume", Order = 2, GroupName = "VP Value Area")]
        [Range(1, 100)]
        public int ValueAreaPercent
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Enable SessionLookback", Description = "Use all session bars for Volume Profile", Order = 3, GroupName = "VP Value Area")]
        public bool SessionLookback
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "LookBack Period", Description = "Number of bars to include in Volume Profile", Order = 4, GroupName = "VP Value Area")]
        [Range(1, int.MaxValue)]
        public int Period
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Enable Value Area Fill", Description = "Show-Hide Value Area Background Color", Order = 5, GroupName = "VP Value Area")]
        public bool FillValueArea
        { get; set; }

        /// <summary>
        /// WPF brushes cannot be XML-serialized, so each brush property is XmlIgnore and is paired
        /// with a hidden string property that converts it through Serialize.BrushToString and
        /// StringToBrush when the workspace is saved or loaded.
        /// </summary>
        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Value Area Fill", GroupName = "VP Value Area", Order = 6)]
        public System.Windows.Media.Brush MovingValueAreaFill
        { get; set; }

        /// <summary>
        /// Hidden string form of MovingValueAreaFill, used only for saving and loading.
        /// </summary>
        [Browsable(false)]
        public string MovingValueAreaFillSerialize
        {
            get { return Serialize.BrushToString(MovingValueAreaFill); }
            set { MovingValueAreaFill = Serialize.StringToBrush(value); }
        }

        [Range(1, 100)]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Value Area Fill Opacity (%)", GroupName = "VP Value Area", Order = 7)]
        public int MovingValueAreaFillOpa
        { get; set; }

        /// <summary>
        /// EMA period for the HVA, LVA and POC plots. With period 1 the EMA weight is 2/(1+1)=1, so
        /// each plotted value equals the raw value for that bar.
        /// </summary>
        [Range(1, 256)]
        [Display(ResourceType = typeof(Custom.Resource), Name = "HVA LVA Ema Plot Smoothing Period", Description = "HVA LVA Ema Plot Smoothing Period, 1 = No Smoothing", GroupName = "VP Value Area", Order = 8)]
        public int VAEmaPlotSmoothPeriod
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Description = "HVA LVA Plot Increasing Slope Color", Name = "Value Area Plots Increasing Slope Color", GroupName = "VP Value Area", Order = 9)]
        public System.Windows.Media.Brush VaUpSlopeColor
        { get; set; }

        [Browsable(false)]
        public string VaUpSlopeColorSerialize
        {
            get { return Serialize.BrushToString(VaUpSlopeColor); }
            set { VaUpSlopeColor = Serialize.StringToBrush(value); }
        }
        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Description = "HVA LVA Plot Neutral Slope Color", Name = "Value Area Plots Neutral Slope Color", GroupName = "VP Value Area", Order = 10)]
        public System.Windows.Media.Brush VaEvenSlopeColor
        { get; set; }

        [Browsable(false)]
        public string VaEvenSlopeColorSerialize
        {
            get { return Serialize.BrushToString(VaEvenSlopeColor); }
            set { VaEvenSlopeColor = Serialize.StringToBrush(value); }
        }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Description = "HVA LVA Plot Decreasing Slope Color", Name = "Value Area Plots Decreasing Slope Color", GroupName = "VP Value Area", Order = 11)]
        public System.Windows.Media.Brush VaDownSlopeColor
        { get; set; }

        [Browsable(false)]
        public string VaDownSlopeColorSerialize
        {
            get { return Serialize.BrushToString(VaDownSlopeColor); }
            set { VaDownSlopeColor = Serialize.StringToBrush(value); }
        }

        [NinjaScriptProperty]
        [Display(Name = "Show HVA", Description = "Show-Hide High Value Area Plot", Order = 12, GroupName = "VP Value Area")]
        public bool ShowHVA
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Description = "High Value Area Dash Style", Name = "HVA DashStlye", GroupName = "VP Value Area", Order = 13)]
        public DashStyleHelper HVADashStyle
        { get; set; }

        [Range(1, 100)]
        [Display(ResourceType = typeof(Custom.Resource), Description = "High Value Area Width", Name = "HVA Width", GroupName = "VP Value Area", Order = 14)]
        public int HVAWidth
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show LVA", Description = "Show-Hide Low Value Area Plot", Order = 18, GroupName = "VP Value Area")]
        public bool ShowLVA
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Description = "Low Value Area Dash Style", Name = "LVA DashStlye", GroupName = "VP Value Area", Order = 19)]
        public DashStyleHelper LVADashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Description = "Low Value Area Width", Name = "Low Value Area Width", GroupName = "VP Value Area", Order = 20)]
        [Range(1, 100)]
        public int LVAWidth
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show POC", Description = "Show-Hide Point Of Control Plot", Order = 24, GroupName = "VP Value Area")]
        public bool ShowPOC
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Description = "POC Plot Color", Name = "Point Of Control Color", GroupName = "VP Value Area", Order = 25)]
        [XmlIgnore]
        public System.Windows.Media.Brush POCColor
        { get; set; }

        [Browsable(false)]
        public string PocColorSerialize
        {
            get { return Serialize.BrushToString(POCColor); }
            set { POCColor = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Description = "Point Of Control Dash Style", Name = "POC DashStlye", GroupName = "VP Value Area", Order = 26)]
        public DashStyleHelper POCDashStyle
        { get; set; }

        [Range(1, 100)]
        [Display(ResourceType = typeof(Custom.Resource), Description = "Point Of Control Width", Name = "POC Width", GroupName = "VP Value Area", Order = 27)]
        public int POCWidth
        { get; set; }

        #endregion

        #region VWAP
        [Display(ResourceType = typeof(Custom.Resource), Description = "Show Hide all VWAP plots", Name = "Enable VWAP Display", GroupName = "VWAP", Order = 1)]
        public bool EnableVwapDisplay
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Enable SessionLookback", Description = "Use all session bars for Vwap", Order = 2, GroupName = "VWAP")]
        public bool VwapSessionLookback
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Description = "Vwap Lookback Period", Name = "Vwap Lookback", GroupName = "VWAP", Order = 3)]
        [Range(1, 256)]
        public int VwapPeriod
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show Vwap", GroupName = "VWAP", Order = 4)]
        public bool ShowVwap
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Vwap Price Above Color", GroupName = "VWAP", Order = 5)]
        public System.Windows.Media.Brush VwapPriceAboveColor
        { get; set; }

        [Browsable(false)]
        public string VwapPriceAboveColorSerialize
        {
            get { return Serialize.BrushToString(VwapPriceAboveColor); }
            set { VwapPriceAboveColor = Serialize.StringToBrush(value); }
        }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Vwap Price Below Color", GroupName = "VWAP", Order = 6)]
        public System.Windows.Media.Brush VwapPriceBelowColor
        { get; set; }

        [Browsable(false)]
        public string VwapPriceBelowColorSerialize
        {
            get { return Serialize.BrushToString(VwapPriceBelowColor); }
            set { VwapPriceBelowColor = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Name = "Vwap Dash Style", GroupName = "VWAP", Order = 7)]
        public DashStyleHelper VwapDashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Name = "Vwap Width", GroupName = "VWAP", Order = 8)]
        [Range(1, 100)]
        public int VwapWidth
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show High Vwap 1st Band", GroupName = "VWAP", Order = 9)]
        public bool ShowHighVwapStd1
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "High Vwap 1st Band Color", GroupName = "VWAP", Order = 10)]
        public System.Windows.Media.Brush VwapHighBand1Color
        { get; set; }

        [Browsable(false)]
        public string VwapHighBand1ColorSerialize
        {
            get { return Serialize.BrushToString(VwapHighBand1Color); }
            set { VwapHighBand1Color = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Description = "", Name = "High Vwap 1st Band Dash Style", GroupName = "VWAP", Order = 11)]
        public DashStyleHelper VwapHighBand1DashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Name = "High Vwap 1st Band Width", GroupName = "VWAP", Order = 12)]
        [Range(1, 100)]
        public int VwapHighBand1Width
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show Low Vwap 1st Band", GroupName = "VWAP", Order = 13)]
        public bool ShowLowVwapStd1
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Low Vwap 1st Band Color", GroupName = "VWAP", Order = 14)]
        public System.Windows.Media.Brush VwapLowBand1Color
        { get; set; }

        [Browsable(false)]
        public string VwapLowBand1ColorSerialize
        {
            get { return Serialize.BrushToString(VwapLowBand1Color); }
            set { VwapLowBand1Color = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Description = "", Name = "Low Vwap 1st Band Dash Style", GroupName = "VWAP", Order = 15)]
        public DashStyleHelper VwapLowBand1DashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Name = "Low Vwap 1st Band Width", GroupName = "VWAP", Order = 16)]
        [Range(1, 100)]
        public int VwapLowBand1Width
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show High Vwap 2nd Std Bands", GroupName = "VWAP", Order = 17)]
        public bool ShowHighVwapStd2
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "High Vwap 2nd Band Color", GroupName = "VWAP", Order = 18)]
        public System.Windows.Media.Brush VwapHighBand2Color
        { get; set; }

        [Browsable(false)]
        public string VwapHighBand2ColorSerialize
        {
            get { return Serialize.BrushToString(VwapHighBand2Color); }
            set { VwapHighBand2Color = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Description = "", Name = "High Vwap 2nd Band Dash Style", GroupName = "VWAP", Order = 19)]
        public DashStyleHelper VwapHighBand2DashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Name = "High Vwap 2nd Band Width", GroupName = "VWAP", Order = 20)]
        [Range(1, 100)]
        public int VwapHighBand2Width
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show Low Vwap 2st Band", GroupName = "VWAP", Order = 21)]
        public bool ShowLowVwapStd2
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Low Vwap 2nd Band Color", GroupName = "VWAP", Order = 22)]
        public System.Windows.Media.Brush VwapLowBand2Color
        { get; set; }

        [Browsable(false)]
        public string VwapLowBand2ColorSerialize
        {
            get { return Serialize.BrushToString(VwapLowBand2Color); }
            set { VwapLowBand2Color = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Description = "", Name = "Low Vwap 2nd Band Dash Style", GroupName = "VWAP", Order = 23)]
        public DashStyleHelper VwapLowBand2DashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Name = "Low Vwap 2nd Band Width", GroupName = "VWAP", Order = 24)]
        [Range(1, 100)]
        public int VwapLowBand2Width
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show High Vwap 3rd Std Bands", GroupName = "VWAP", Order = 25)]
        public bool ShowHighVwapStd3
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "High Vwap 3rd Band Color", GroupName = "VWAP", Order = 26)]
        public System.Windows.Media.Brush VwapHighBand3Color
        { get; set; }

        [Browsable(false)]
        public string VwapHighBand3ColorSerialize
        {
            get { return Serialize.BrushToString(VwapHighBand3Color); }
            set { VwapHighBand3Color = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Description = "", Name = "High Vwap 3rd Band Dash Style", GroupName = "VWAP", Order = 27)]
        public DashStyleHelper VwapHighBand3DashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Name = "High Vwap 3rd Band Width", GroupName = "VWAP", Order = 28)]
        [Range(1, 100)]
        public int VwapHighBand3Width
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Show Low Vwap 3rd Band", GroupName = "VWAP", Order = 29)]
        public bool ShowLowVwapStd3
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Low Vwap 3rd Band Color", GroupName = "VWAP", Order = 30)]
        public System.Windows.Media.Brush VwapLowBand3Color
        { get; set; }

        [Browsable(false)]
        public string VwapLowBand3ColorSerialize
        {
            get { return Serialize.BrushToString(VwapLowBand3Color); }
            set { VwapLowBand3Color = Serialize.StringToBrush(value); }
        }

        [Display(ResourceType = typeof(Custom.Resource), Description = "", Name = "Low Vwap 3rd Band Dash Style", GroupName = "VWAP", Order = 31)]
        public DashStyleHelper VwapLowBand3DashStyle
        { get; set; }

        [Display(ResourceType = typeof(Custom.Resource), Name = "High Vwap 3rd Band Width", GroupName = "VWAP", Order = 32)]
        [Range(1, 100)]
        public int VwapLowBand3Width
        { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Vwap Band Std Lookback Window", Description = "Vwap bands are more reactive to price with a smaller lookback window", GroupName = "VWAP", Order = 33)]
        public int VwapBandStdLookback
        { get; set; }
        #endregion

        #region VP_BARS

        [NinjaScriptProperty]
        [Display(Name = "Show Volume Profile", Description = "Hide-Show Volume Profile Bars", GroupName = "VP Bars", Order = 0)]
        public bool RenderVp
        { get; set; }

        /// <summary>
        /// Reads and writes the sessionWidth field that OnRender scales with. With 90, a profile
        /// spanning 400 pixels of time is drawn at most 360 pixels wide.
        /// </summary>
        [Range(10, 100)]
        [Display(ResourceType = typeof(Custom.Resource), Description = "Maximum Plot Width as a % of the Charts Session Width", Name = "Max Plot Session Width(%)", GroupName = "VP Bars", Order = 1)]
        public int SessionWidth
        { get { return sessionWidth; } set { sessionWidth = value; } }

        [Display(ResourceType = typeof(Custom.Resource), Description = "Minimum Profile Plot Width in Chart Pixels", Name = "Min Volume Profile Plot Width(Pixels)", GroupName = "VP Bars", Order = 2)]
        [Range(1, 1000)]
        public int MinVpPlotWidthPixels
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Vp Bar Color", GroupName = "VP Bars", Order = 3)]
        public System.Windows.Media.Brush VpBrush
        { get; set; }

        [Browsable(false)]
        public string VpBrushSerialize
        {
            get { return Serialize.BrushToString(VpBrush); }
            set { VpBrush = Serialize.StringToBrush(value); }
        }

        /// <summary>
        /// The setter raises anything below 1 to 1, so entering 0 stores 1, which is 1% opacity.
        /// Other values are stored as given.
        /// </summary>
        [Range(0, 100), Display(ResourceType = typeof(Custom.Resource), Name = "Bars Opacity(%)", GroupName = "VP Bars", Order = 4)]
        public double Opacity
        { get { return alpha; } set { alpha = Math.Max(1, value); } }

        [Display(Name = "ValueArea", Description = "Show Value Area Bars", GroupName = "VP Bars", Order = 5)]
        public bool EnableValueArea
        { get; set; }

        [XmlIgnore]
        [Display(ResourceType = typeof(Custom.Resource), Name = "Value Are Bars Color", GroupName = "VP Bars", Order = 6)]
        public System.Windows.Media.Brush VaBrush
        { get; set; }

        [Browsable(false)]
        public string VaBrushSerialize
        {
            get { return Serialize.BrushToString(VaBrush); }
            set { VaBrush = Serialize.StringToBrush(value); }
        }
        #endregion
        #endregion

        #region OTHER_PROPERTIES

        /// <summary>
        /// Smoothed value-area high, the same series the alerts compare closes against.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Series<double> HighValueArea
        {
            get { return Values[0]; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Series<double> LowValueArea
        {
            get { return Values[1]; }
        }
        #region Alerts

        [Display(Order = 1, Name = "Break In High Alert", GroupName = "Value Area Alerts", Description = "Play alert when price crosses into VA from above")]
        public bool HvaAlertEnabled
        { get; set; }

        [Display(Order = 2, Name = "Break In Low Alert", GroupName = "Value Area Alerts", Description = "Play alert when price crosses into VA from below")]
        public bool LvaAlertEnabled
        { get; set; }

        [Display(Order = 3, Name = "Break Out High Alert", GroupName = "Value Area Alerts", Description = "Play alert when Bars Break Above Va")]
        public bool VaHighBreakAlertEnabled
        { get; set; }

        [Display(Order = 4, Name = "Break Out Low Alert", GroupName = "Value Area Alerts", Description = "Play alert when Bars Break Below Va")]
        public bool VaLowBreakAlertEnabled
        { get; set; }

        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "WAV Files (*.wav)|*.wav")]
        [Display(Order = 5, Name = "Break In High Alert Sound", GroupName = "Value Area Alerts")]
        public string HvaAlertSound
        { get; set; }

        [Display(Order = 6, Name = "Break In High Log Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush HvaAlertBgBrush
        { get; set; }

        [Browsable(false)]
        public string HvaAlertBgBrushSerialize
        {
            get { return Serialize.BrushToString(HvaAlertBgBrush); }
            set { HvaAlertBgBrush = Serialize.StringToBrush(value); }
        }

        [Display(Order = 7, Name = "Break In High Log Font Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush HvaAlertFgBrush
        { get; set; }

        [Browsable(false)]
        public string HvaAlertFgBrushSerialize
        {
            get { return Serialize.BrushToString(HvaAlertFgBrush); }
            set { HvaAlertFgBrush = Serialize.StringToBrush(value); }
        }

        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "WAV Files (*.wav)|*.wav")]
        [Display(Order = 8, Name = "Break In Low Alert Sound", GroupName = "Value Area Alerts")]
        public string LvaAlertSound
        { get; set; }

        [Display(Order = 9, Name = "Break In Low Log Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush LvaAlertBgBrush
        { get; set; }

        [Browsable(false)]
        public string LvaAlertBgBrushSerialize
        {
            get { return Serialize.BrushToString(LvaAlertBgBrush); }
            set { LvaAlertBgBrush = Serialize.StringToBrush(value); }
        }

        [Display(Order = 10, Name = "Break In Low Log Font Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush LvaAlertFgBrush
        { get; set; }

        [Browsable(false)]
        public string LvaAlertFgBrushSerialize
        {
            get { return Serialize.BrushToString(LvaAlertFgBrush); }
            set { LvaAlertFgBrush = Serialize.StringToBrush(value); }
        }

        /// <summary>
        /// A breakout alert fires when the consecutive-close counter equals this number exactly, so
        /// a run of closes outside the area raises it once, on the Nth bar.
        /// </summary>
        [NinjaScriptProperty]
        [Range(1, 5000)]
        [Display(Order = 11, Name = "Va High-Low Break Consecutive Bars", GroupName = "Value Area Alerts", Description = "Number Of Consecutive Bars Closes Above-Below VA Needed to Trigger alert")]
        public int BarsOutOfVaTriggerCount
        { get; set; }

        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "WAV Files (*.wav)|*.wav")]
        [Display(Order = 12, Name = "Break Out High Alert Sound", GroupName = "Value Area Alerts")]
        public string VaHighBreakAlertSound
        { get; set; }

        [Display(Order = 13, Name = "Break Out High Log Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush VaHighBreakAlertBgBrush
        { get; set; }

        [Browsable(false)]
        public string VaHighBreakAlertBgBrushSerialize
        {
            get { return Serialize.BrushToString(VaHighBreakAlertBgBrush); }
            set { VaHighBreakAlertBgBrush = Serialize.StringToBrush(value); }
        }

        [Display(Order = 14, Name = "Break Out High Log Font Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush VaHighBreakFgBrush
        { get; set; }

        [Browsable(false)]
        public string VaHighBreakFgBrushSerialize
        {
            get { return Serialize.BrushToString(VaHighBreakFgBrush); }
            set { VaHighBreakFgBrush = Serialize.StringToBrush(value); }
        }

        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "WAV Files (*.wav)|*.wav")]
        [Display(Order = 15, Name = "Break Out Low Alert Sound", GroupName = "Value Area Alerts")]
        public string VaLowBreakAlertSound
        { get; set; }

        [Display(Order = 16, Name = "Break Out Low Alert Log Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush VaLowBreakAlertBgBrush
        { get; set; }

        [Browsable(false)]
        public string VaLowBreakAlertBgBrushSerialize
        {
            get { return Serialize.BrushToString(VaLowBreakAlertBgBrush); }
            set { VaLowBreakAlertBgBrush = Serialize.StringToBrush(value); }
        }

        [Display(Order = 17, Name = "Break Out Low Alert Log Font Color", GroupName = "Value Area Alerts")]
        [XmlIgnore]
        public System.Windows.Media.Brush VaLowBreakFgBrush
        { get; set; }

        [Browsable(false)]
        public string VaLowBreakFgBrushSerialize
        {
            get { return Serialize.BrushToString(VaLowBreakFgBrush); }
            set { VaLowBreakFgBrush = Serialize.StringToBrush(value); }
        }

        /// <summary>
        /// Only the time of day is compared in OnBarUpdate, so the date part has no effect. Both
        /// ends are inclusive, and a window whose start is later than its end matches no time.
        /// </summary>
        [PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
        [Display(Order = 18, Name = "Alert Start Time", GroupName = "Value Area Alerts", Description = "Time must be equal to or greater than to trigger")]
        public DateTime AlertStartTime
        { get; set; }

        [PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
        [Display(Order = 19, Name = "Alert End Time", GroupName = "Value Area Alerts", Description = "Time must be less than or equal than to trigger")]
        public DateTime AlertEndTime
        { get; set; }

        #endregion
                #region Shortcut Button
        [Display(Order = 1, Name = "Top Margin", GroupName = "Chart Quickshow Button", Description = "Show-Hide Shortcut Button Top Margin(pixels) ")]
        public int ShortCutButtonTopMargin
        { get; set; }
        #endregion
        #endregion
        // declare DLL and DLL functions
        private int indx_id = -1;
        /// <summary>
        /// Gate for the bar loop. Values below 3 mean the native bar call is still attempted, 3
        /// means it failed and processing stops, and 4 means it succeeded and the analysis runs.
        /// DataLoaded sets 2 when initialisation returns a negative value, which still lets the bar
        /// call be tried.
        /// </summary>
        private int is_error = -1;
        private string err_str = "";
        /// <summary>
        /// Numeric parameters sent to the native indicator through TAS_IndicatorSetParameter slots
        /// 0 to 2.
        /// </summary>
        private int length = 7;
        private int mapLength = 7;
        private int minSignal_123 = 2;

        /// <summary>
        /// Sets defaults and plots in SetDefaults, adds the tick series and plot-wide appearance in
        /// Configure, allocates series and initialises the native library in DataLoaded, builds the
        /// button strip on Realtime, and detaches it on Terminated.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"River 1.2A";
                Name = "EvviBex1.2A";
                // With OnBarClose, IsFirstTickOfBar is true on every primary update, so the
                // per-bar branches in OnBarUpdate run once per closed bar.
                Calculate = Calculate.OnBarClose;
                IsOverlay = true;
                DisplayInDataBox = true;
                DrawOnPricePanel = true;
                DrawHorizontalGridLines = true;
                DrawVerticalGridLines = true;
                PaintPriceMarkers = true;
                ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;
                //Disable this property if your indicator requires custom values that cumulate with each new market data event. 
                //See Help Guide for additional information.
                BarsRequiredToPlot = 0;
                IsSuspendedWhileInactive = false;
                ValueAreaPercent = 70;
                SessionLookback = true;
                Period = 50;
                MovingValueAreaFill = Brushes.DodgerBlue;
                MovingValueAreaFillOpa = 35;
                RenderVp = false;
                sessionWidth = 90;

                EnableValueArea = true;
                VpBrush = Brushes.SlateGray;
                VaBrush = Brushes.Black;
                alpha = 50;

                // Plot indexes used everywhere: 0 HVA, 1 LVA, 2 POC, 3 VWAP, 4 to 6 the upper
                // bands 1 to 3, and 7 to 9 the lower bands 1 to 3.
                AddPlot(new Stroke(Brushes.Orange, HVADashStyle, HVAWidth), PlotStyle.Dot, "HighValueArea");
                AddPlot(new Stroke(Brushes.Orange, LVADashStyle, LVAWidth), PlotStyle.Dot, "LowValueArea");
                AddPlot(new Stroke(Brushes.Orange, POCDashStyle, POCWidth), PlotStyle.Dot, "POC");
                AddPlot(Brushes.Orange, "Vwap");
                AddPlot(Brushes.Orange, "Vwap Stdv H1");
                AddPlot(Brushes.Orange, "Vwap Stdv H2");
                AddPlot(Brushes.Orange, "Vwap Stdv H3");
                AddPlot(Brushes.Orange, "Vwap Stdv L1");
                AddPlot(Brushes.Orange, "Vwap Stdv L2");
                AddPlot(Brushes.Orange, "Vwap Stdv L3");
                // Plot appearance comes from this indicator's own properties, applied in
                // Configure, OnBarUpdate and the button handlers, instead of from the plot editor.
                ArePlotsConfigurable = false;

                VaUpSlopeColor = Brushes.Green;
                VaEvenSlopeColor = Brushes.Yellow;
                VaDownSlopeColor = Brushes.Red;

                VwapPriceAboveColor = Brushes.Green;
                VwapPriceBelowColor = Brushes.Red;
                VwapPeriod = 20;
                VwapSessionLookback = true;
                EnableVwapDisplay = true;
                ShowVwap = true;
                VwapDashStyle = DashStyleHelper.Solid;
                VwapWidth = 1;

                ShowHighVwapStd1 = true;
                VwapHighBand1Color = Brushes.Lime;
                VwapHighBand1DashStyle = DashStyleHelper.Solid;
                VwapHighBand1Width = 1;

                ShowHighVwapStd2 = true;
                VwapHighBand2Color = Brushes.Lime;
                VwapHighBand2DashStyle = DashStyleHelper.Solid;
                VwapHighBand2Width = 1;

                ShowHighVwapStd3 = true;
                VwapHighBand3Color = Brushes.Lime;
                VwapHighBand3DashStyle = DashStyleHelper.Solid;
                VwapHighBand3Width = 1;

                ShowLowVwapStd1 = true;
                VwapLowBand1Color = Brushes.IndianRed;
                VwapLowBand1DashStyle = DashStyleHelper.Solid;
                VwapLowBand1Width = 1;

                ShowLowVwapStd2 = true;
                VwapLowBand2Color = Brushes.IndianRed;
                VwapLowBand2DashStyle = DashStyleHelper.Solid;
                VwapLowBand2Width = 1;

                ShowLowVwapStd3 = true;
                VwapLowBand3Color = Brushes.IndianRed;
                VwapLowBand3DashStyle = DashStyleHelper.Solid;
                VwapLowBand3Width = 1;

                MinVpPlotWidthPixels = 300;
                VwapBandStdLookback = 30;
                FillValueArea = true;
                ShowValueArea = true;
                VAEmaPlotSmoothPeriod = 1;

                ShowHVA = true;
                HVAWidth = 1;
                HVADashStyle = DashStyleHelper.Dash;

                HvaAlertEnabled = false;
                HvaAlertSound = System.IO.Path.Combine(Globals.InstallDir, "sounds", "Alert1.wav");
                HvaAlertBgBrush = Brushes.Red;
                HvaAlertFgBrush = Brushes.White;

                ShowLVA = true;
                LVAWidth = 1;
                LVADashStyle = DashStyleHelper.Dash;

                LvaAlertEnabled = false;
                LvaAlertSound = System.IO.Path.Combine(Globals.InstallDir, "sounds", "Alert1.wav");
                LvaAlertBgBrush = Brushes.Green;
                LvaAlertFgBrush = Brushes.White;

                BarsOutOfVaTriggerCount = 2;

                VaHighBreakAlertEnabled = false;
                VaHighBreakAlertBgBrush = Brushes.White;
                VaHighBreakFgBrush = Brushes.Green;
                VaHighBreakAlertSound = System.IO.Path.Combine(Globals.InstallDir, "sounds", "Alert1.wav");

                VaLowBreakAlertEnabled = false;
                VaLowBreakAlertBgBrush = Brushes.White;
                VaLowBreakFgBrush = Brushes.Red;
                VaLowBreakAlertSound = System.IO.Path.Combine(Globals.InstallDir, "sounds", "Alert1.wav");

                // Adds 07:00 and 16:10 to the default date, and only the TimeOfDay part is used
                // later.
                AlertStartTime = AlertStartTime.Date + new TimeSpan(7, 0, 0);
                AlertEndTime = AlertEndTime.Date + new TimeSpan(16, 10, 0);

                ShowPOC = false;
                POCColor = Brushes.Blue;
                POCWidth = 1;
                POCDashStyle = DashStyleHelper.Dash;

                ShortCutButtonTopMargin = 100;

            }
            else if (State == State.Configure)
            {
                // Adds the one-tick series as BarsInProgress 1, which is the only path by which
                // trades reach the profiles and VWAP sums.
                AddDataSeries(Data.BarsPeriodType.Tick, 1);
                vaEntryAlertBar = -1;
                // Band plots 4 to 9 are coloured plot-wide, not per bar. A hidden band gets a
                // transparent brush, and btnVwapClick repeats this choice when toggled.
                if (ShowHighVwapStd1 && EnableVwapDisplay)
                {
                    Plots[4].Brush = VwapHighBand1Color;
                    Plots[4].DashStyleHelper = VwapHighBand1DashStyle;
                    Plots[4].Width = VwapHighBand1Width;
                }
                else
                {
                    Plots[4].Brush = Brushes.Transparent;
                }

                if (ShowHighVwapStd2 && EnableVwapDisplay)
                {
                    Plots[5].Brush = VwapHighBand2Color;
                    Plots[5].DashStyleHelper = VwapHighBand2DashStyle;
                    Plots[5].Width = VwapHighBand2Width;
                }
                else
                {
                    Plots[5].Brush = Brushes.Transparent;
                }

                if (ShowHighVwapStd3 && EnableVwapDisplay)
                {
                    Plots[6].Brush = VwapHighBand3Color;
                    Plots[6].DashStyleHelper = VwapHighBand3DashStyle;
                    Plots[6].Width = VwapHighBand3Width;
                }
                else
                {
                    Plots[6].Brush = Brushes.Transparent;
                }

                if (ShowLowVwapStd1 && EnableVwapDisplay)
                {
                    Plots[7].Brush = VwapLowBand1Color;
                    Plots[7].DashStyleHelper = VwapLowBand1DashStyle;
                    Plots[7].Width = VwapLowBand1Width;
                }
                else
                {
                    Plots[7].Brush = Brushes.Transparent;
                }

                if (ShowLowVwapStd2 && EnableVwapDisplay)
                {
                    Plots[8].Brush = VwapLowBand2Color;
                    Plots[8].DashStyleHelper = VwapLowBand2DashStyle;
                    Plots[8].Width = VwapLowBand2Width;
                }
                else
                {
                    Plots[8].Brush = Brushes.Transparent;
                }

                if (ShowLowVwapStd3 && EnableVwapDisplay)
                {
                    Plots[9].Brush = VwapLowBand3Color;
                    Plots[9].DashStyleHelper = VwapLowBand3DashStyle;
                    Plots[9].Width = VwapLowBand3Width;
                }
                else
                {
                    Plots[9].Brush = Brushes.Transparent;
                }


                // The POC plot shows only when both its own switch and the value-area master
                // switch are on.
                if (ShowPOC && ShowValueArea)
                {
                    Plots[2].Brush = POCColor;
                    Plots[2].DashStyleHelper = POCDashStyle;
                    Plots[2].Width = POCWidth;
                }
                else
                {
                    Plots[2].Brush = Brushes.Transparent;
                }
            }
            else if (State == State.DataLoaded)
            {
                // The session iterator is built on the primary bars, so session boundaries follow
                // the primary series' trading hours.
                sessItr = new SessionIterator(Bars);
                volProfiles = new List<VolProfile>();

                // Infinite lookback keeps every bar's value, which the rolling subtraction at
                // barVpSeries[Period] and the button loops over whole brush series rely on.
                barVpSeries = new Series<VolProfile>(this, MaximumBarsLookBack.Infinite);
                barVwapDollars = new Series<double>(this, MaximumBarsLookBack.Infinite);
                barVwapVol = new Series<double>(this, MaximumBarsLookBack.Infinite);
                barVwapCloseDiff = new Series<double>(this, MaximumBarsLookBack.Infinite);

                vaHigh = new Series<double>(this, MaximumBarsLookBack.Infinite);
                vaLow = new Series<double>(this, MaximumBarsLookBack.Infinite);
                vpPoc = new Series<double>(this, MaximumBarsLookBack.Infinite);
                vwapBrushes = new Series<System.Windows.Media.Brush>(this, MaximumBarsLookBack.Infinite);

                vahBrushes = new Series<System.Windows.Media.Brush>(this, MaximumBarsLookBack.Infinite);
                valBrushes = new Series<System.Windows.Media.Brush>(this, MaximumBarsLookBack.Infinite);

                PrintTo = PrintTo.OutputTab1;

                // First native initialisation. It stores the handle and sets the three parameters
                // once.
                if (indx_id == -1)
                {
                    indx_id = TAS_IndicatorInit("NinjaTrader", "RIVER", this.Instrument.FullName);
                    TAS_IndicatorSetParameter(indx_id, 0, (double)length);
                    TAS_IndicatorSetParameter(indx_id, 1, (double)minSignal_123);
                    TAS_IndicatorSetParameter(indx_id, 2, (double)mapLength);
                }

                // Calls the initialiser again only to test the result. A negative value prints a
                // message and sets is_error to 2.
                if (TAS_IndicatorInit("NinjaTrader", "RIVER", this.Instrument.FullName) < 0)
                {
                    Print("INDICATOR NOT ENTITLED. For help, please email support@vendor.example");
                    is_error = 2;
                }

                TAS_IndicatorSetParameter(indx_id, 0, (double)length);
                TAS_IndicatorSetParameter(indx_id, 1, (double)minSignal_123);
                TAS_IndicatorSetParameter(indx_id, 2, (double)length);
            }
            else if (State == State.Realtime)
            {
                // The button strip is built on the UI thread through Dispatcher.Invoke. Clearing
                // installDP inside the call keeps it from being installed twice.
                if (installDP)
                {
                    Dispatcher.Invoke(() => { installDP = false; InstallDP(); });
                }
            }
            else if (State == State.Terminated)
            {

                // Removes the button panel, unhooks the tab handler and drops the references. Any
                // exception is printed and not rethrown, so shutdown continues.
                try
                {
                    if (cc != null)
                    {
                        if (dp != null)
                        {
                            cc.Children.Remove(dp);
                            dp.Children.Clear();
                            dp = null;

                            Chart ch = System.Windows.Window.GetWindow(cc.Parent) as Chart;
                            if (ch != null)
                                ch.MainTabControl.SelectionChanged -= MySelectionChangedHandler;
                        }
                        cc = null;
                    }
                }
                catch (Exception e)
                {
                    Print(e.Message);
                }
            }
        }

        protected override void OnBarUpdate()
        {
            // Packs the bar time for the native call as integers. The date becomes
            // year*10000+month*100+day, and a time of 9:30:05 becomes 93005.
            DateTime e1 = Time[0];
            int edate = e1.Year * 10000 + e1.Month * 100 + e1.Day;
            int etime = e1.Hour * 10000 + e1.Minute * 100 + e1.Second;
            // The native bar call is made only while is_error is below 3, so it runs until the
            // first success (4) or failure (3), and later bars skip it.
            if (is_error < 3)
            {
                if (TAS_IndicatorSetBar(indx_id, CurrentBar, edate, etime, Open[0], High[0], Low[0], Close[0], Volume[0], 0) < 0)
                {
                    is_error = 3;
                    Print("INDICATOR NOT ENTITLED. For help, please email support@vendor.example");
                }
                else
                {
                    is_error = 4;
                }
            }

            // The analysis runs only after a successful native bar call. After a failure nothing
            // more is computed or plotted.
            if (is_error > 3)
            {
                try
                {
                    #region VP_INIT


                    // Checked on updates of both series. The first series to reach a new session
                    // resets the counters and moves the iterator, and the other then sees the same
                    // session.
                    if (sessItr.IsNewSession(Time[0], true))
                    {
                        if (PrintDebug)
                            Print("NewSession: " + Time[0]);

                        // Breakout runs never continue across a session boundary.
                        consecutiveClosesBelowValueArea = 0;
                        consecutiveClosesAboveValueArea = 0;

                        sessItr.GetNextSession(Time[0], true);

                        // Session mode starts a fresh profile for each session and keeps the old
                        // ones in volProfiles, so each session is drawn separately.
                        if (SessionLookback)
                        {
                            curSesVolProfile = new VolProfile(sessItr.ActualSessionBegin, sessItr.ActualSessionEnd, ValueAreaPercent);
                            volProfiles.Add(curSesVolProfile);
                        }
                        else
                        {
                            // Rolling mode creates its single profile, per-bar profile and zeroed
                            // VWAP sums only on bar 0. Later sessions reuse them, and the window
                            // is kept by trimming.
                            if (CurrentBar == 0)
                            {
                                curSesVolProfile = new VolProfile(sessItr.ActualSessionBegin, sessItr.ActualSessionEnd, ValueAreaPercent);
                                volProfiles.Add(curSesVolProfile);

                                curBarVolProfile = new VolProfile(Time[0], Time[0], 100);

                                curBarVwapVol = 0;
                                curBarVwapDollars = 0;
                            }
                        }
                    }
                    #endregion

                    // Each tick adds its price and volume to the active profile (and to the
                    // per-bar profile in rolling mode) and to the VWAP running sums.
                    if (BarsInProgress == 1)
                    {
                        curSesVolProfile.AddTrade(Close[0], Volume[0]);
                        if (!SessionLookback)
                            curBarVolProfile.AddTrade(Close[0], Volume[0]);
                        curBarVwapVol += Volume[0];
                        curBarVwapDollars += Close[0] * Volume[0];
                    }

                    #region VP_CALLCS
                    // Primary bar: trims the rolling window, recomputes value area, POC and VWAP,
                    // sets colours, checks alerts and redraws the fill.
                    if (BarsInProgress == 0)
                    {
                        // Rolling trim. It runs once per primary bar, before the new bar's per-bar
                        // profile is created.
                        if (!SessionLookback && IsFirstTickOfBar)
                        {
                            if (CurrentBar >= Period)
                            {
                                // Subtracts the bar now Period bars back. With Period 50 on bar
                                // 60, bar 10's volume at each price is removed, prices left at
                                // zero or below are dropped, and the total Vol falls by the same
                                // amounts.
                                foreach (var kvp in barVpSeries[Period].VolPrices)
                                {
                                    double price = kvp.Key;
                                    double vol = kvp.Value;

                                    if (curSesVolProfile.VolPrices.ContainsKey(price))
                                    {
                                        curSesVolProfile.VolPrices[price] -= vol;
                                        if (curSesVolProfile.VolPrices[price] <= 0)
                                            curSesVolProfile.VolPrices.Remove(price);

                                        curSesVolProfile.Vol -= vol;
                                    }
                                }

                                // The dropped bar's profile is emptied and released, so only the
                                // last Period per-bar profiles stay in memory.
                                barVpSeries[Period].VolPrices.Clear();
                                barVpSeries[Period] = null;

                                // Moves the profile's start to the oldest bar still in the window
                                // (bar 11 in the example above) so OnRender places the drawing
                                // correctly.
                                curSesVolProfile.Start = Time.GetValueAt(CurrentBar - Period + 1);
                                curSesVolProfile.End = sessItr.ActualSessionEnd;
                            }

                            // Each new bar gets its own empty per-bar profile. The ticks that
                            // follow add to it, and it is stored so it can be subtracted Period
                            // bars later.
                            if (CurrentBar > 0)
                            {
                                curBarVolProfile = new VolProfile(Time[0], Time[0], 100);
                                barVpSeries[0] = curBarVolProfile;
                            }
                            else
                            {
                                // On bar 0 the per-bar profile was already created during session
                                // setup, so it is just stored.
                                barVpSeries[0] = curBarVolProfile;
                            }
                        }

                        // get va hi-lo

                        curSesVolProfile.UpdateValueArea(this);

                        // Value area from the current profile goes into the raw series, then its
                        // EMA into the plot. The alerts and fill use the smoothed plot values.
                        vaHigh[0] = curSesVolProfile.ValueAreaHigh;
                        Values[0][0] = EMA(vaHigh, VAEmaPlotSmoothPeriod)[0];

                        vaLow[0] = curSesVolProfile.ValueAreaLow;
                        Values[1][0] = EMA(vaLow, VAEmaPlotSmoothPeriod)[0];

                        
                        // Entry alert. It needs the previous close outside the smoothed area and
                        // this close back across the matching edge.
                        if (CurrentBar > 0)
                        {
                            // Previous close above the HVA or below the LVA, so price came from
                            // outside the area.
                            if (Close[1] > Values[0][1] || Close[1] < Values[1][1])
                            {
                                // At most one entry alert per bar. The high check is tested first,
                                // so the low alert cannot also fire on the same bar.
                                if (vaEntryAlertBar != CurrentBar)
                                {
                                    // Both ends of the time window are inclusive and are compared
                                    // on time of day only.
                                    if (Time[0].TimeOfDay >= AlertStartTime.TimeOfDay)
                                    {
                                        if (Time[0].TimeOfDay <= AlertEndTime.TimeOfDay)
                                        {
                                            // CrossBelow over one bar means the last close went
                                            // from above the HVA plot to below it.
                                            if (HvaAlertEnabled && CrossBelow(Close, Values[0], 1))
                                            {
                                                string message = String.Format("Value Area Entered from Above at: {0: HH:mm:ss}, Bar: {1}", Time[0], CurrentBar);

                                                Alert("HVA Alert", Priority.High, message, HvaAlertSound, 0, HvaAlertBgBrush, HvaAlertFgBrush);
                                                vaEntryAlertBar = CurrentBar;
                                            }
                                            else if (LvaAlertEnabled && CrossAbove(Close, Values[1], 1))
                                            {
                                                string message = String.Format("Value Area Entered from Below at: {0: HH:mm:ss}, Bar: {1}", Time[0], CurrentBar);

                                                Alert("LVA Alert", Priority.High, message, LvaAlertSound, 0, LvaAlertBgBrush, LvaAlertFgBrush);
                                                vaEntryAlertBar = CurrentBar;
                                            }

                                        }
                                    }
                                }
                            }
                        }

                        // Breakout count. Each new bar judges the bar that just closed, [1],
                        // against that bar's smoothed HVA and LVA.
                        if (IsFirstTickOfBar && CurrentBar > 0)
                        {
                            // The first bar of a trading day is not counted, since its previous
                            // bar belongs to the prior day.
                            if (Bars.BarsSinceNewTradingDay > 0)
                            {
                                if (Close[1] > Values[0][1])
                                    consecutiveClosesAboveValueArea++;
                                else
                                    consecutiveClosesAboveValueArea = 0;

                                if (Close[1] < Values[1][1])
                                    consecutiveClosesBelowValueArea++;
                                else
                                    consecutiveClosesBelowValueArea = 0;

                                if (Time[1].TimeOfDay >= AlertStartTime.TimeOfDay)
                                {
                                    if (Time[1].TimeOfDay <= AlertEndTime.TimeOfDay)
                                    {
                                        // Fires on equality only. With a count of 2, the second
                                        // consecutive close above the area alerts, and a third
                                        // does not.
                                        if (VaHighBreakAlertEnabled && consecutiveClosesAboveValueArea == BarsOutOfVaTriggerCount)
                                        {
                                            string message = String.Format("Value Area High Break: {0: HH:mm:ss}, Bar: {1}", Time[1], CurrentBar - 1);
                                            Alert("Va High Break Alert", Priority.High, message, VaHighBreakAlertSound, 0, VaHighBreakAlertBgBrush, VaHighBreakFgBrush);
                                        }

                                        if (VaLowBreakAlertEnabled && consecutiveClosesBelowValueArea == BarsOutOfVaTriggerCount)
                                        {
                                            string message = String.Format("Value Area Low Break: {0: HH:mm:ss}, Bar: {1}", Time[1], CurrentBar - 1);
                                            Alert("Va Low Break Alert", Priority.High, message, VaLowBreakAlertSound, 0, VaLowBreakAlertBgBrush, VaLowBreakFgBrush);
                                        }
                                    }
                                }
                            }


                        }


                        // POC is smoothed with the same EMA period as the value-area lines.
                        vpPoc[0] = curSesVolProfile.Poc;
                        Values[2][0] = EMA(vpPoc, VAEmaPlotSmoothPeriod)[0];
                        // This bar's tick sums are stored per bar so that SUM can total any window
                        // of them.
                        barVwapDollars[0] = curBarVwapDollars;
                        barVwapVol[0] = curBarVwapVol;

                        // vwap

                        int vwapBarsAgo = VwapSessionLookback ? Bars.BarsSinceNewTradingDay + 1 : VwapPeriod;
                        // VWAP over the session or the last VwapPeriod bars is total dollars
                        // divided by total volume. Bars of 1000/10 and 2020/20 give 3020/30 ≈
                        // 100.67. In session mode the window is 1 on the session's first bar.
                        var vwap = SUM(barVwapDollars, vwapBarsAgo)[0] / SUM(barVwapVol, vwapBarsAgo)[0];
                        Values[3][0] = vwap;

                        // Uses the larger distance of high or low from VWAP. With H 102, L 99 and
                        // VWAP 100 the distance is 2, stored as 4.
                        var curBarVwapClosePriceDiff = Math.Max(Math.Abs(High[0] - vwap), Math.Abs(Low[0] - vwap));
                        barVwapCloseDiff[0] = curBarVwapClosePriceDiff * curBarVwapClosePriceDiff;

                        // Root mean of those squares over the shorter of the VWAP window and
                        // VwapBandStdLookback. One stored 4 gives 2, so the bands sit at
                        // 102/104/106 and 98/96/94.
                        var stdev = Math.Sqrt(SUM(barVwapCloseDiff, Math.Min(vwapBarsAgo, VwapBandStdLookback))[0] / Math.Min(vwapBarsAgo, VwapBandStdLookback));

                        // vwap bands
                        Values[4][0] = Values[3][0] + stdev;
                        Values[5][0] = Values[3][0] + stdev * 2;
                        Values[6][0] = Values[3][0] + stdev * 3;

                        Values[7][0] = Values[3][0] - stdev;
                        Values[8][0] = Values[3][0] - stdev * 2;
                        Values[9][0] = Values[3][0] - stdev * 3;

                        // In session mode the first bar of each session is made transparent on
                        // every plot, so the lines do not join across sessions.
                        if (Bars.IsFirstBarOfSession && SessionLookback)
                        {
                            PlotBrushes[0][0] = Brushes.Transparent;
                            PlotBrushes[1][0] = Brushes.Transparent;
                            PlotBrushes[2][0] = Brushes.Transparent;
                            PlotBrushes[3][0] = Brushes.Transparent;
                            vwapBrushes[0] = Brushes.Transparent;
                            PlotBrushes[4][0] = Brushes.Transparent;
                            PlotBrushes[5][0] = Brushes.Transparent;
                            PlotBrushes[6][0] = Brushes.Transparent;
                            PlotBrushes[7][0] = Brushes.Transparent;
                            PlotBrushes[8][0] = Brushes.Transparent;
                            PlotBrushes[9][0] = Brushes.Transparent;
                            vahBrushes[0] = Brushes.Transparent;
                            valBrushes[0] = Brushes.Transparent;
                        }
                        else
                        {
                            // Slope colour from the smoothed HVA compared with its previous value.
                            // It is stored even when hidden so toggling can restore it.
                            if (IsRising(Values[0]))
                                vahBrushes[0] = VaUpSlopeColor;
                            else if (IsFalling(Values[0]))
                                vahBrushes[0] = VaDownSlopeColor;
                            else
                                vahBrushes[0] = VaEvenSlopeColor;

                            if (ShowValueArea && ShowHVA)
                            {
                                PlotBrushes[0][0] = vahBrushes[0];
                                Plots[0].DashStyleHelper = HVADashStyle;
                                Plots[0].Width = HVAWidth;
                            }
                            else
                            {
                                PlotBrushes[0][0] = Brushes.Transparent;
                            }

                            if (IsRising(Values[1]))
                                valBrushes[0] = VaUpSlopeColor;
                            else if (IsFalling(Values[1]))
                                valBrushes[0] = VaDownSlopeColor;
                            else
                                valBrushes[0] = VaEvenSlopeColor;

                            if (ShowValueArea && ShowLVA)
                            {
                                PlotBrushes[1][0] = valBrushes[0];
                                Plots[1].DashStyleHelper = LVADashStyle;
                                Plots[1].Width = LVAWidth;
                            }
                            else
                            {
                                PlotBrushes[1][0] = Brushes.Transparent;
                            }

                            // VWAP is coloured by where this bar closed relative to it. A close
                            // equal to VWAP counts as below.
                            vwapBrushes[0] = Close[0] > Values[3][0] ? VwapPriceAboveColor : VwapPriceBelowColor;
                            if (ShowVwap && EnableVwapDisplay)
                            {
                                PlotBrushes[3][0] = vwapBrushes[0];
                                Plots[3].DashStyleHelper = VwapDashStyle;
                                Plots[3].Width = VwapWidth;
                            }
                            else
                            {
                                PlotBrushes[3][0] = Brushes.Transparent;
                            }
                        }

                        // Resets the tick sums after they were copied above. Doing it earlier
                        // would store zero for this bar.
                        if (IsFirstTickOfBar)
                        {
                            curBarVwapDollars = 0;
                            curBarVwapVol = 0;
                        }

                        // Session mode tags each fill with its session date, so every session
                        // keeps its own region spanning back to the session start. Rolling mode
                        // redraws one region over the whole chart.
                        DrawingTools.Region region = null;
                        if (SessionLookback)
                            region = Draw.Region(this, "vafill" + sessItr.ActualSessionBegin.ToShortDateString(), 0, Bars.BarsSinceNewTradingDay, Values[0], Values[1], null, MovingValueAreaFill, MovingValueAreaFillOpa, 0);
                        else
                            region = Draw.Region(this, "vafill", 0, CurrentBar, Values[0], Values[1], null, MovingValueAreaFill, MovingValueAreaFillOpa, 0);
                        // The region is always drawn and only hidden, so the ValueArea button can
                        // later find it by its tag and show it.
                        if (!FillValueArea || !ShowValueArea)
                            region.IsVisible = false;
                    }
                    #endregion VP_CALLCS
                }
                catch (Exception e)
                {
                    // Prints the bar time with the exception and rethrows, which stops the
                    // indicator.
                    Print(Time[0] + " " + e.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Native entry points, with stdcall convention and strings marshalled by default.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("TASIndicators.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int TAS_IndicatorInit(string tpe, string ind, string sym);
        [System.Runtime.InteropServices.DllImport("TASIndicators.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int TAS_IndicatorSetBar(int id, int barno, int edate, int etime, double O, double H, double L, double C, double pV, double nV);
        [System.Runtime.InteropServices.DllImport("TASIndicators.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern double TAS_IndicatorValue(int id, int valid);
        [System.Runtime.InteropServices.DllImport("TASIndicators.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int TAS_IndicatorSetParameter(int id, int parm, double val);



        /// <summary>
        /// Rebuilds the field brushes for the new render target, disposing the old ones first, and
        /// updates the toggle label's text colour to the chart's text colour.
        /// </summary>
        public override void OnRenderTargetChanged()
        {
            base.OnRenderTargetChanged();

            if (ml != null)
                ml.Foreground = ChartControl.Properties.ChartText;

            if (barBrushDx != null)
                barBrushDx.Dispose();
            if (vaBrushDx != null)
                vaBrushDx.Dispose();

            if (RenderTarget != null)
            {
                barBrushDx = VpBrush.ToDxBrush(RenderTarget);
                barBrushDx.Opacity = (float)(alpha / 100);
                vaBrushDx = VaBrush.ToDxBrush(RenderTarget);
                vaBrushDx.Opacity = (float)(alpha / 100);
            }
        }

        /// <summary>
        /// When RenderVp is on, draws each profile in volProfiles as horizontal bars, one per
        /// stored price level, with length proportional to that level's volume against the POC
        /// level.
        /// </summary>
        protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            try
            {
                base.OnRender(chartControl, chartScale);

                if (!RenderVp) return;
                if (Bars == null || Bars.Instrument == null || IsInHitTest) return;

                double tickSize = Bars.Instrument.MasterInstrument.TickSize;
                // Local brushes made for this pass and disposed at the end. They hide the
                // same-named fields inside this method.
                Brush barBrushDx = VpBrush.ToDxBrush(RenderTarget);
                barBrushDx.Opacity = (float)(alpha / 100);
                Brush vaBrushDx = VaBrush.ToDxBrush(RenderTarget);
                vaBrushDx.Opacity = (float)(alpha / 100);

                foreach (VolProfile volProfile in volProfiles)
                {
                    // A profile's left edge is its Start time on screen, and its full width is the
                    // pixel span to End scaled by sessionWidth percent.
                    int x1 = chartControl.GetXByTime(volProfile.Start);
                    var width = (chartControl.GetXByTime(volProfile.End) - x1) * (sessionWidth / 100.0f);

                    // In rolling mode the Start-to-End span can be narrow, so the width is raised
                    // to at least MinVpPlotWidthPixels.
                    if (!SessionLookback)
                        width = Math.Max(width, MinVpPlotWidthPixels);

                    foreach (var kvp in volProfile.VolPrices)
                    {
                        double price = kvp.Key;
                        double vol = kvp.Value;

                        // Each level covers one tick centred on its price. top is the lower
                        // price's pixel row, and bottom is the higher price's row, which is the
                        // smaller Y on screen.
                        double y = price - (tickSize / 2.0);
                        int top = chartScale.GetYByValue(y);
                        int bottom = chartScale.GetYByValue(y + tickSize);
                        // Row height less one pixel for a gap, but never below 1. A 6-pixel tick
                        // gives 5.
                        float barBottom = Math.Max(1.0f, Math.Abs(bottom - top) - 1.0f);

                        // Levels inside the profile's own value area use the value-area brush when
                        // EnableValueArea is on, and all others use the bar brush.
                        Brush brsh = null;
                        if (EnableValueArea && price >= volProfile.ValueAreaLow && price <= volProfile.ValueAreaHigh)
                            brsh = vaBrushDx;
                        else
                            brsh = barBrushDx;

                        // Bar length is scaled against the POC level's volume. A level with 300
                        // against a POC with 600 at a width of 400 gets 200 pixels, and the POC
                        // itself gets the full width.
                        float barWidth = (float)vol / (float)volProfile.VolPrices[volProfile.Poc] * width;
                        RenderTarget.FillRectangle(new RectangleF(x1, bottom, barWidth, barBottom), brsh);
                    }
                }
                barBrushDx.Dispose();
                vaBrushDx.Dispose();
            }
            catch (Exception e)
            {
                Print(Time[0] + " " + e.ToString());
                throw;
            }
        }
        #region Quick Button
        /// <summary>
        /// Chart control the panel was installed on, kept so Terminated can unhook it.
        /// </summary>
        private ChartControl cc;

        /// <summary>
        /// Horizontal panel holding the toggle buttons. It starts hidden and is shown by clicking
        /// the label.
        /// </summary>
        private StackPanel dp;
        private StackPanel mSp;
        private Label ml;
        
        private Button btnValueArea;
        private Button btnVwap;
        private Button btnBreakoutAlert;
        private Button btnBreakinAlert;
        private Button btnVpBars;

        private bool aboveVaAlertTriggered;
        private bool belowVaAlertTriggered;

        /// <summary>
        /// Counts of consecutive closed bars above the HVA or below the LVA. They are reset at each
        /// session and whenever a close is back inside.
        /// </summary>
        private int consecutiveClosesBelowValueArea;
        private int consecutiveClosesAboveValueArea;

        /// <summary>
        /// True until the button strip is installed, which makes the install happen once on the
        /// first Realtime transition.
        /// </summary>
        private bool installDP = true;



        /// <summary>
        /// Clears the flag before installing, so a repeated call does not build a second strip.
        /// </summary>
        private void InstallDPNow()
        {

            this.installDP = false;
            InstallDP();
        }

        /// <summary>
        /// Returns false when constructing the font family throws ArgumentException, and true
        /// otherwise.
        /// </summary>
        private bool DoesFontExist(string ffname)
        {
            try
            {
                new FontFamily(ffname);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the button strip: a "&gt;" label that shows or hides a panel of five toggle
        /// buttons, placed at the top left below ShortCutButtonTopMargin. It also subscribes to tab
        /// changes so the panel follows the active chart tab.
        /// </summary>
        private void InstallDP()
        {
            try
            {
                cc = this.ChartControl;
                Chart ch;
                ch = System.Windows.Window.GetWindow(cc.Parent) as Chart;
                if (ch != null)
                    ch.MainTabControl.SelectionChanged += MySelectionChangedHandler;

                // create a stackpanel
                mSp = new StackPanel();
                mSp.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                mSp.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // Only the top margin is set, from ShortCutButtonTopMargin in pixels.
                mSp.Margin = new Thickness(0, ShortCutButtonTopMargin, 0, 0);
                mSp.Orientation = System.Windows.Controls.Orientation.Horizontal;

                dp = new StackPanel();
                dp.Orientation = System.Windows.Controls.Orientation.Horizontal;
                // Hidden keeps the panel's layout space, so the ">" label does not move when it is
                // toggled.
                dp.Visibility = System.Windows.Visibility.Hidden;

                int buttonHeight = 23;

                btnValueArea = new Button();
                btnValueArea.Height = buttonHeight;
                btnValueArea.Name = "";
                btnValueArea.Content = "ValueArea";
                btnValueArea.MinWidth = 50;
                btnValueArea.FontSize = 10;
                btnValueArea.Click += btnVpClick;
                btnValueArea.Background = ShowValueArea ? Brushes.OliveDrab : Brushes.Firebrick;

                btnVwap = new Button();
                btnVwap.Height = buttonHeight;
                btnVwap.Name = "";
                btnVwap.Content = "VWAP";
                btnVwap.FontSize = 10;
                btnVwap.MinWidth = 50;
                btnVwap.Click += btnVwapClick;
                btnVwap.Background = EnableVwapDisplay ? Brushes.OliveDrab : Brushes.Firebrick;

                btnBreakinAlert = new Button();
                btnBreakinAlert.Height = buttonHeight;
                btnBreakinAlert.Name = "";
                btnBreakinAlert.Content = "Breakin Alerts";
                btnBreakinAlert.FontSize = 10;
                btnBreakinAlert.Click += btnAlertBreakinClick;
                btnBreakinAlert.MinWidth = 50;

                // The two alert buttons are coloured only when both flags agree. A mixed setting
                // leaves the default background until the first click sets both flags to one
                // value.
                if((HvaAlertEnabled && LvaAlertEnabled) || (!HvaAlertEnabled && !LvaAlertEnabled))
                {
                    btnBreakinAlert.Background = HvaAlertEnabled ? Brushes.OliveDrab : Brushes.Firebrick;                    
                }


                btnBreakoutAlert = new Button();
                btnBreakoutAlert.Height = buttonHeight;
                btnBreakoutAlert.Name = "";
                btnBreakoutAlert.Content = "Breakout Alerts";
                btnBreakoutAlert.FontSize = 10;
                btnBreakoutAlert.Click += btnAlertBreakoutClick;
                btnBreakoutAlert.MinWidth = 50;

                if((VaHighBreakAlertEnabled && VaLowBreakAlertEnabled)|| (!VaHighBreakAlertEnabled && !VaLowBreakAlertEnabled))
                {
                    btnBreakoutAlert.Background = VaHighBreakAlertEnabled ? Brushes.OliveDrab : Brushes.Firebrick;                    
                }

                btnVpBars = new Button();
                btnVpBars.Height = buttonHeight;
                btnVpBars.Name = "";
                btnVpBars.Content = "VP Bars";
                btnVpBars.FontSize = 10;
                btnVpBars.Click += btnVpBarsClick;
                btnVpBars.MinWidth = 50;
                btnVpBars.Background = RenderVp ? Brushes.OliveDrab : Brushes.Firebrick;


                dp.Children.Add(btnValueArea);
                dp.Children.Add(btnVwap);
                dp.Children.Add(btnVpBars);
                dp.Children.Add(btnBreakinAlert);
                dp.Children.Add(btnBreakoutAlert);

                // Clickable ">" label that toggles the button panel. Its colour follows the chart
                // text colour, and OnRenderTargetChanged updates it.
                ml = new Label();
                ml.Content = ">";
                ml.FontSize = 20;
                ml.FontWeight = FontWeights.Bold;
                ml.Background = Brushes.Transparent;
                ml.Foreground = ChartControl.Properties.ChartText;
                ml.BorderBrush = Brushes.Transparent;
                ml.Focusable = false;
                ml.MouseLeftButtonDown += new MouseButtonEventHandler(tb_click);

                mSp.Children.Add(ml);
                mSp.Children.Add(dp);

                // Adding the panel to UserControlCollection places it over the chart.
                UserControlCollection.Add(mSp);

                cc.InvalidateVisual();
            }
            catch (Exception e)
            {
                Print(e.Message);
            }
        }

        /// <summary>
        /// When the user switches tabs, the panel is shown only if the newly selected tab holds
        /// this indicator's chart.
        /// </summary>
        private void MySelectionChangedHandler(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                ChartTab cht = (e.AddedItems[0] as System.Windows.Controls.TabItem).Content as ChartTab;
                if (cht != null && dp != null)
                {
                    // Collapsed on other tabs, unlike the Hidden state used by the label toggle.
                    dp.Visibility = cht.ChartControl == this.ChartControl ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Flips the button panel between Visible and Hidden.
        /// </summary>
        protected void tb_click(object sender, RoutedEventArgs rea)
        {
            this.dp.Visibility = this.dp.Visibility == Visibility.Visible ? System.Windows.Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Toggles profile drawing, recolours the button and redraws. OnRender checks RenderVp on
        /// every pass.
        /// </summary>
        protected void btnVpBarsClick(object sender, RoutedEventArgs rea)
        {
            Button btn = sender as Button;
            RenderVp = !RenderVp;
            btn.Background = RenderVp ? Brushes.OliveDrab : Brushes.Firebrick;
            ForceRefresh();
        }


        /// <summary>
        /// Toggles the value-area master switch. It shows or hides every fill region, sets the POC
        /// plot brush, and rewrites the HVA and LVA per-bar brushes from the saved slope colours or
        /// sets them transparent.
        /// </summary>
        protected void btnVpClick(object sender, RoutedEventArgs rea)
        {
            Button btn = sender as Button;
            ShowValueArea = !ShowValueArea;

            if (FillValueArea && ShowValueArea)
            {
                // Iterates a snapshot of the draw objects and matches by the "vafill" tag prefix,
                // which covers both the per-session tags and the rolling tag.
                foreach (var o in DrawObjects.ToList())
                {
                    if (o.IsAttachedToNinjaScript && o.Tag.Contains("vafill") && o is DrawingTools.Region)
                    {
                        var rgn = o as Region;
                        rgn.IsVisible = true;
                    }
                }
            }
            else
            {
                foreach (var o in DrawObjects.ToList())
                {
                    if (o.IsAttachedToNinjaScript && o.Tag.Contains("vafill") && o is DrawingTools.Region)
                    {
                        var rgn = o as Region;
                        rgn.IsVisible = false;
                    }
                }
            }

            if (ShowPOC && ShowValueArea)
            {
                Plots[2].Brush = POCColor;
            }
            else
            {
                Plots[2].Brush = Brushes.Transparent;
            }

            // Copies the saved slope colour for each stored entry back into plot 0, or sets them
            // all transparent, so hiding and showing keeps the original colours.
            if (ShowHVA && ShowValueArea)
            {
                for (int i = 0; i < vahBrushes.Count; i++)
                {
                    PlotBrushes[0].Set(i, vahBrushes.GetValueAt(i));
                }
            }
            else
            {
                for (int i = 0; i < vahBrushes.Count; i++)
                {
                    PlotBrushes[0].Set(i, Brushes.Transparent);
                }
            }

            if (ShowLVA && ShowValueArea)
            {
                for (int i = 0; i < valBrushes.Count; i++)
                {
                    PlotBrushes[1].Set(i, valBrushes.GetValueAt(i));
                }
            }
            else
            {
                for (int i = 0; i < valBrushes.Count; i++)
                {
                    PlotBrushes[1].Set(i, Brushes.Transparent);
                }
            }


            btn.Background = ShowValueArea ? Brushes.OliveDrab : Brushes.Firebrick;
            ForceRefresh();
        }


        /// <summary>
        /// Toggles all VWAP display. The VWAP line is restored per bar from the saved brushes, and
        /// the band plots are switched plot-wide.
        /// </summary>
        protected void btnVwapClick(object sender, RoutedEventArgs rea)
        {
            Button btn = sender as Button;
            EnableVwapDisplay = !EnableVwapDisplay;

            if (ShowVwap && EnableVwapDisplay)
            {
                for (int i = 0; i < vwapBrushes.Count; i++)
                {
                    PlotBrushes[3].Set(i, vwapBrushes.GetValueAt(i));
                }
            }
            else
            {
                // Hides the VWAP line by setting every stored brush entry of plot 3 to
                // transparent.
                for (int i = 0; i < PlotBrushes[3].Count; i++)
                {
                    PlotBrushes[3].Set(i, Brushes.Transparent);
                }
            }



            // Band colours are plot-wide, so one assignment per band covers all bars.
            if (ShowHighVwapStd1 && EnableVwapDisplay)
            {
                Plots[4].Brush = VwapHighBand1Color;
            }
            else
            {
                Plots[4].Brush = Brushes.Transparent;
            }

            if (ShowHighVwapStd2 && EnableVwapDisplay)
            {
                Plots[5].Brush = VwapHighBand2Color;
            }
            else
            {
                Plots[5].Brush = Brushes.Transparent;
            }

            if (ShowHighVwapStd3 && EnableVwapDisplay)
            {
                Plots[6].Brush = VwapHighBand3Color;
            }
            else
            {
                Plots[6].Brush = Brushes.Transparent;
            }

            if (ShowLowVwapStd1 && EnableVwapDisplay)
            {
                Plots[7].Brush = VwapLowBand1Color;
            }
            else
            {
                Plots[7].Brush = Brushes.Transparent;
            }

            if (ShowLowVwapStd2 && EnableVwapDisplay)
            {
                Plots[8].Brush = VwapLowBand2Color;
            }
            else
            {
                Plots[8].Brush = Brushes.Transparent;
            }

            if (ShowLowVwapStd3 && EnableVwapDisplay)
            {
                Plots[9].Brush = VwapLowBand3Color;
            }
            else
            {
                Plots[9].Brush = Brushes.Transparent;
            }

            btn.Background = EnableVwapDisplay ? Brushes.OliveDrab : Brushes.Firebrick;
            ForceRefresh();
        }

        /// <summary>
        /// Sets both entry-alert flags to the same new value, flipping from the HVA flag's current
        /// state.
        /// </summary>
        protected void btnAlertBreakinClick(object sender, RoutedEventArgs rea)
        {
            Button btn = sender as Button;
            this.HvaAlertEnabled = !this.HvaAlertEnabled;
            this.LvaAlertEnabled = this.HvaAlertEnabled;
            btn.Background = HvaAlertEnabled ? Brushes.OliveDrab : Brushes.Firebrick;
        }

        /// <summary>
        /// Sets both breakout-alert flags to the same new value, flipping from the high flag's
        /// current state.
        /// </summary>
        protected void btnAlertBreakoutClick(object sender, RoutedEventArgs rea)
        {
            Button btn = sender as Button;
            this.VaHighBreakAlertEnabled = !this.VaHighBreakAlertEnabled;
            this.VaLowBreakAlertEnabled = this.VaHighBreakAlertEnabled;
            btn.Background = VaHighBreakAlertEnabled ? Brushes.OliveDrab : Brushes.Firebrick;
        }

        #endregion
     
        #region VolumeProfile

        /// <summary>
        /// Volume-at-price profile over a time span. AddTrade accumulates volume and tracks the
        /// POC, UpdateValueArea grows the value area outward from the POC, and the rolling trim
        /// edits VolPrices and Vol directly.
        /// </summary>
        public class VolProfile
        {
            public DateTime Start, End;
            public double Poc, ValueAreaHigh, ValueAreaLow, Vol, ValueAreaPercent;
            public int instId;
            static int instanceCount;
            /// <summary>
            /// Price to total volume, sorted by ascending price, so key index order is price order
            /// for the index walk in UpdateValueArea.
            /// </summary>
            public SortedList<double, double> VolPrices;

            VolProfile()
            {
                // private because we need Start, End
            }

            /// <summary>
            /// Starts empty with a POC sentinel that is not a key, so the first AddTrade always
            /// sets the POC. Each instance takes the next number from a counter shared by all
            /// instances.
            /// </summary>
            public VolProfile(DateTime start, DateTime end, int valueAreaPercent)
            {
                this.Start = start;
                this.End = end;
                this.Poc = double.MinValue;
                this.ValueAreaHigh = 0;
                this.ValueAreaLow = 0;
                this.Vol = 0;
                this.VolPrices = new SortedList<double, double>();
                this.ValueAreaPercent = valueAreaPercent;
                this.instId = instanceCount++;
            }

            /// <summary>
            /// Adds volume at a price and moves the POC to that price when its total now strictly
            /// exceeds the POC level's total. Ties keep the earlier POC.
            /// </summary>
            public void AddTrade(double price, double vol)
            {
                if (VolPrices.ContainsKey(price))
                    VolPrices[price] += vol;
                else
                    VolPrices[price] = vol;

                Vol += vol;

                // When the POC key is missing (initially, or after the rolling trim removed it),
                // the sentinel makes the next traded price the POC regardless of its volume.
                double pocVol = VolPrices.ContainsKey(Poc) ? VolPrices[Poc] : double.MinValue;
                if (pocVol == double.MinValue || VolPrices[price] > pocVol)
                    Poc = price;
            }

            /// <summary>
            /// Sets ValueAreaHigh and ValueAreaLow by growing outward from the POC two price levels
            /// at a time, adding to whichever side's pair holds more volume until the added volume
            /// reaches the target percentage of Vol.
            /// </summary>
            public void UpdateValueArea(Indicator indicator)
            {
                // Returns early, leaving the previous high and low unchanged, when there is no POC
                // level.
                if (!VolPrices.ContainsKey(Poc)) return;

                double valueAreaVol = VolPrices[Poc];
                // Target volume, truncated to an integer. A Vol of 1000 at 70% gives 700.
                int sumNeeded = (int)(Vol * (ValueAreaPercent / 100.0));

                // Distances from the POC index to the outer level of the next pair on each side. A
                // POC at index 5 first looks at indexes 4 and 3 below and 6 and 7 above.
                int pocPrevKeysIndx = 2;
                int pocNextKeysIndx = 2;
                int currIdx = VolPrices.IndexOfKey(Poc);
                ValueAreaHigh = Poc;
                ValueAreaLow = Poc;

                // A side contributes 0 once fewer than two levels remain beyond its last step, so
                // only full pairs are counted.
                while (valueAreaVol < sumNeeded)
                {
                    double vol_down = 0;
                    if (currIdx - pocPrevKeysIndx >= 0)
                    {
                        try
                        {
                            vol_down = VolPrices.Values[currIdx - pocPrevKeysIndx + 1];
                            vol_down += VolPrices.Values[currIdx - pocPrevKeysIndx];
                        }
                        catch (Exception)
                        {
                            indicator.Print(currIdx - pocPrevKeysIndx);
                            throw;
                        }
                    }

                    double vol_up = 0;
                    if (currIdx + pocNextKeysIndx < VolPrices.Count)
                    {
                        vol_up = VolPrices.Values[currIdx + pocNextKeysIndx];
                        vol_up += VolPrices.Values[currIdx + pocNextKeysIndx - 1];
                    }

                    // Both sides exhausted, so the area stops short of the target.
                    if (vol_up == 0 && vol_down == 0)
                        break;

                    // On equal pair volumes the upper side wins. The edge moves to the outer level
                    // of the chosen pair, and that side's offset advances by two.
                    if (vol_up >= vol_down)
                    {
                        valueAreaVol += vol_up;

                        if (currIdx + pocNextKeysIndx < VolPrices.Count)
                            ValueAreaHigh = VolPrices.Keys[currIdx + pocNextKeysIndx];

                        pocNextKeysIndx += 2;
                    }
                    else
                    {
                        valueAreaVol += vol_down;
                        if (currIdx - pocPrevKeysIndx >= 0)
                            ValueAreaLow = VolPrices.Keys[currIdx - pocPrevKeysIndx];
                        pocPrevKeysIndx += 2;
                    }
                }
            }
        }
        #endregion
    }
}
