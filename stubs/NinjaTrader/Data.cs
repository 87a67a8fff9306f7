// Stand-in for the NinjaTrader 8 host (NinjaTrader.Data): just what TAS_River_SR.cs uses.
// Its sessions are calendar days; the real host takes them from the instrument's trading hours.
using System;
using NinjaTrader.Cbi;

namespace NinjaTrader.Data
{
    public enum BarsPeriodType
    {
        Tick
    }

    public class Bars
    {
        public Instrument Instrument
        { get; set; }

        public int BarsSinceNewTradingDay
        { get; set; }

        public bool IsFirstBarOfSession
        { get; set; }
    }

    public class SessionIterator
    {
        /// <summary>
        /// The bars are ignored here; NinjaTrader reads their trading hours.
        /// </summary>
        public SessionIterator(Bars bars)
        {
        }

        public DateTime ActualSessionBegin
        { get; private set; }

        public DateTime ActualSessionEnd
        { get; private set; }

        // A bar stamped at a session's end belongs to that session when the stamps are bar ends.
        public bool IsNewSession(DateTime time, bool includesEndTimeStamp)
        {
            return includesEndTimeStamp ? time > ActualSessionEnd : time >= ActualSessionEnd;
        }

        public void GetNextSession(DateTime time, bool includesEndTimeStamp)
        {
            DateTime begin = time.Date;
            if (includesEndTimeStamp && time == begin)
                begin = begin.AddDays(-1);
            ActualSessionBegin = begin;
            ActualSessionEnd = begin.AddDays(1);
        }
    }
}
