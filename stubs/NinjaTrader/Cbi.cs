// Stand-in for the NinjaTrader 8 host (NinjaTrader.Cbi): just what TAS_River_SR.cs uses.
namespace NinjaTrader.Cbi
{
    public class Instrument
    {
        public string FullName
        { get; set; }

        public MasterInstrument MasterInstrument
        { get; set; }
    }

    public class MasterInstrument
    {
        public double TickSize
        { get; set; }
    }
}
