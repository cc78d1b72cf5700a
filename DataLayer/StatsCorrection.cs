/*
 * Accumulates one user's correction statistics for a document and writes them into the document's
 * user statistics at a fixed index. The record is stored when the object is constructed and
 * rewritten on every Update.
 */
using Galtarix.Cascade.XDoc;

namespace Galtarix.GALNEREL.DataLayer
{
    [System.Runtime.Serialization.DataContract]
    public class StatsCorrection
    {

        private readonly CscUsrStatistic _userStat;
        private readonly CscXDocument _xDoc;
        private readonly int _statIndex;
        private int _timeInMs;

        public StatsCorrection(CscXDocument xDoc, int statIndex, string userName)
        {
            _userStat = new CscUsrStatisticClass {Module = CscXDocModuleStatistic.cscXDocMStatSSC, UserName = userName};
            _statIndex = statIndex;
            _xDoc = xDoc;
            _xDoc.UsrStatistics.Update(statIndex, _userStat);
        }


        /// <summary>
        /// start is milliseconds since the Unix epoch, converted to ticks and formatted as
        /// yyyyMMddHHmmss; a start of 1000 gives the epoch plus one second.
        /// </summary>
        public void Update(long start, int time, int keyStrokes)
        {
            //Performance in 100's of nanoseconds and date in UTC strings
            var ticks = start * System.TimeSpan.TicksPerMillisecond + new System.DateTime(1970, 1, 1).Ticks;

            /* Updates the object from web */
            _userStat.DateTime = new System.DateTime(ticks).ToString("yyyyMMddHHmmss");
            // Time and keystrokes add up across calls, while the timestamp is replaced by the
            // latest start.
            _timeInMs += time;
            _userStat.TimeSpan = _timeInMs;
            _userStat.Keystrokes += keyStrokes;
            _xDoc.UsrStatistics.Update(_statIndex, _userStat);
        }
    }
}
