namespace backend
{
    /// <summary>
    /// One loading timer for analytics: started at launch (Init) or when the player leaves the
    /// welcome screen (Welcome), and read when the wait ends. Reading does not stop it.
    /// </summary>
    public class AnalyticsHelper
    {
        public enum TimerReason { Init, Welcome }

        private static AnalyticsHelper instance;

        public static AnalyticsHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AnalyticsHelper();
                }
                return instance;
            }
        }

        public TimerReason Reason { get; private set; }

        private long startTimeMS;

        public void StartTimer(TimerReason reason)
        {
            Reason = reason;
            startTimeMS = Utils.GetTimestampMS();
        }

        /// <summary>
        /// Milliseconds since the last StartTimer, or 0 if it was never started.
        /// </summary>
        public long EndTimer()
        {
            if (startTimeMS == 0)
            {
                return 0;
            }
            return Utils.GetTimestampMS() - startTimeMS;
        }
    }
}
