using System;
using UnityStandIn;
using Utility;
using Xunit;

namespace Teldelix.Tests
{
    // The session time-out and the scheduled reports are CronJobs: run by the frame loop when their time comes,
    // a daily one again only on the next day, and none once released.
    [Collection(nameof(CurrentUser))]
    public class CronJobTests
    {
        [Fact]
        public void JobsRunOnTheFrameLoopAtTheirTimeUntilReleased()
        {
            int daily = 0, once = 0, released = 0, passedToday = 0;
            DateTime soon = DateTime.Now.AddSeconds(0.5);
            CronJob dailyJob = CronJob.Create(CronJob.Interval.Day, soon, () => daily++, true);
            CronJob onceJob = CronJob.Create(CronJob.Interval.Once, soon, () => once++, true);
            CronJob releasedJob = CronJob.Create(CronJob.Interval.Once, soon, () => released++, true);
            // Its time today passed a minute ago, so a daily job's next run is tomorrow and it
            // must not run here.
            CronJob passedJob = CronJob.Create(CronJob.Interval.Day, DateTime.Now.AddMinutes(-1), () => passedToday++, true);
            try
            {
                releasedJob.Release();
                // Three frames come well before the half second, so no job is due yet.
                Player.RunFrames(3);
                Assert.Equal(0, daily + once);

                Assert.True(Player.RunUntil(() => daily == 1 && once == 1, 10f));
                Assert.True(DateTime.Now >= soon);

                // Frames for another second: nothing runs twice, nothing released or due tomorrow runs at all
                DateTime until = DateTime.Now.AddSeconds(1);
                Player.RunUntil(() => DateTime.Now > until);
                Assert.Equal(1, daily);
                Assert.Equal(1, once);
                Assert.Equal(0, released);
                Assert.Equal(0, passedToday);
                // A once job that has run, and a released job, compare equal to null. A daily job
                // still running does not.
                Assert.True(onceJob == null);
                Assert.True(releasedJob == null);
                Assert.False(dailyJob == null);
            }
            finally
            {
                dailyJob.Release();
                passedJob.Release();
                // One more frame, so the releases take effect before the check below.
                Player.RunFrame();
            }
            Assert.True(dailyJob == null);
        }
    }
}
