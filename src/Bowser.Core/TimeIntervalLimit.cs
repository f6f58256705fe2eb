namespace Bowser.Core
{
    /// <summary>
    /// Lets an action run at most once per interval of seconds.
    /// </summary>
    public class TimeIntervalLimit
    {
        private readonly float interval;
        private float lastRunTime = float.NegativeInfinity;

        public TimeIntervalLimit(float interval)
        {
            this.interval = interval;
        }

        /// <summary>
        /// True when the interval has passed since the last run, which then counts as a run.
        /// </summary>
        public bool CanRun(float time)
        {
            if (time - lastRunTime < interval)
            {
                return false;
            }

            lastRunTime = time;
            return true;
        }
    }
}
