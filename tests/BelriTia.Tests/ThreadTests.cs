/*
 * Exercises the thread and process helpers and a license check. ThreadIF runs a function and
 * returns its result, reports a busy or timed-out worker and can kill it. MyProcess starts, waits
 * for and kills programs, and MyTimeout expires after its duration. The ThreadIF cases reuse one
 * instance, so each step waits for the worker to finish first; otherwise the next call would find
 * it still busy.
 */
using System;
using System.Threading;
using Xunit;

namespace BelriTia.Tests
{
    public class ThreadTests
    {
        [Fact]
        public void RunsAFunctionOnAThreadAndReturnsItsResult()
        {
            var t = new ThreadIF();
            object result = "";
            // The function gets 21 as its argument and writes 42 through res, and SyncRunFunc
            // returns the function's own return value, 7.
            int rc = t.SyncRunFunc((object arg, ref object res) => { res = (int)arg * 2; return 7; }, "double", 5000, 21, ref result);
            Assert.Equal(7, rc);
            Assert.Equal(42, result);

            object none = null;
            t.SyncRunFunc((object arg, ref object res) => { res = 1; return 0; }, "none", 5000, null, ref none);
            Assert.Null(none);

            // An exception inside the function becomes -1, with its message left in
            // ERR.m_errorMsg.
            Assert.Equal(-1, t.SyncRunFunc((object arg, ref object res) => { throw new InvalidOperationException("bad"); }, "throws", 5000, null, ref none));
            Assert.Equal("bad", ERR.m_errorMsg);
        }

        [Fact]
        public void ReportsBusyTimeoutAndKill()
        {
            var release = new ManualResetEvent(false);
            var t = new ThreadIF();
            Assert.Equal(0, t.AsyncRunFunc((object arg, ref object res) => { release.WaitOne(); return 1; }, "slow", null));
            // While the first function is blocked on release, another start returns -134, whether
            // async or sync.
            Assert.Equal(-134, t.AsyncRunFunc((object arg, ref object res) => 2, "second", null));
            object result = null;
            Assert.Equal(-134, t.SyncRunFunc((object arg, ref object res) => 2, "third", 100, null, ref result));
            Assert.False(t.Wait(20));
            release.Set();
            Assert.True(t.Wait(5000));
            Assert.Equal(1, t.m_threadResult);

            var blocked = new ManualResetEvent(false);
            // The 50 ms wait runs out before the function returns, giving -115. The function keeps
            // running until blocked is set, hence the Wait before the next step.
            Assert.Equal(-115, t.SyncRunFunc((object arg, ref object res) => { blocked.WaitOne(); return 3; }, "timeout", 50, null, ref result));
            blocked.Set();
            Assert.True(t.Wait(5000));

            bool wasKilled = false;
            // With the extra 5000 argument, the endless function is killed after the timeout.
            // wasKilled is set and the stored result becomes -114, and the same instance can start
            // a new function afterwards.
            Assert.Equal(-115, t.SyncRunFunc((object arg, ref object res) => { while (true) Thread.Sleep(5); }, "forever", 50, 5000, null, ref result, ref wasKilled));
            Assert.True(wasKilled);
            Assert.Equal(-114, t.m_threadResult);
            Assert.Equal(0, t.AsyncRunFunc((object arg, ref object res) => 4, "after", null));
            Assert.True(t.Wait(5000));
            Assert.Equal(4, t.m_threadResult);
        }

        [Fact]
        public void StartsWaitsForAndKillsAProgram()
        {
            var p = new MyProcess(true);
            // A missing executable gives -105 instead of an exception.
            Assert.Equal(-105, p.StartProcess("/no/such/program"));
            Assert.Equal(0, p.StartProcess("/bin/sleep", "10"));
            Assert.False(p.WaitForExit(100));
            p.KillProcess();
            Assert.True(p.WaitForExit(100));

            Assert.Equal(0, p.StartProcess("/bin/true"));
            Assert.True(p.WaitForExit(0));
        }

        [Fact]
        public void TimeoutExpiresAfterItsTime()
        {
            var timeout = new MyTimeout(300);
            Assert.False(timeout.Expired());
            Thread.Sleep(400);
            Assert.True(timeout.Expired());
            timeout.Start(10000);
            Assert.False(timeout.Expired());
            // A zero duration never expires.
            var never = new MyTimeout(0);
            Thread.Sleep(5);
            Assert.False(never.Expired());
        }

        [Fact]
        public void LicenseRefusesAnOptionTheLicenseFileDoesNotList()
        {
            Assert.False(License.CheckLicenseOption(1234, License.LICENSE_OPTION_CSI, false));
            Assert.False(License.CheckLicenseOption(1234, License.LICENSE_OPTION_DSC, false));
        }
    }
}
