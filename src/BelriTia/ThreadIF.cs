/*
 * Runs a delegate on a newly created thread and lets callers join it, optionally aborting it when
 * the wait times out. AsyncRunFunc fills the public fields and starts the thread. FuncInThread
 * stores the delegate's return code and output object. The Wait overloads clear m_thread once the
 * thread has ended, and a null m_thread is what lets the next start go ahead.
 */
namespace BelriTia
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// Runs one function at a time on its own thread; result codes are 0 started, -134 busy, -115
    /// timed out, -114 aborted, -1 the function threw.
    /// </summary>
    public class ThreadIF
    {
        public int m_threadResult;
        public object m_arg;
        public object m_objResult;
        public bool m_abort;
        public Thread m_thread;
        public ThreadFunc m_func;

        public void FuncInThread()
        {
            try 
            {
                m_threadResult = m_func(m_arg, ref m_objResult);
            }
            catch (ThreadAbortException)
            {
                // Reached when WaitKill aborts the thread; ResetAbort runs only for an abort
                // flagged by this class, so the thread ends without the exception being rethrown.
                m_threadResult = -114;
                if (m_abort)
                {
                    Thread.ResetAbort();
                    m_abort = false;
                }
            }            
            catch (Exception ex)
            {
                m_threadResult = ERR.RErr(-1, ex.Message);
            }
        }

        public bool Wait(int timeout)
        {
            object objResult = null;
            return Wait(timeout, ref objResult);
        }

        public bool Wait(
            int timeout, 
            ref object objResult)
        {
            bool joinResult = false;

            if (m_thread == null)
            {
                // No thread ever started, or one already joined and cleared, counts as finished.
                return true;
            }

            try
            {
                joinResult = m_thread.Join(timeout);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            if (joinResult)
            {
                // The output is handed back only when the caller passes a non-null objResult, so
                // passing null means the result is not wanted.
                if (objResult != null)
                {
                    objResult = m_objResult;
                }
                // Clearing the reference marks the instance idle for the next AsyncRunFunc.
                m_thread = null;
            }

            return joinResult;
        }

        public bool WaitKill(
            int timeout, 
            int killTimeout)
        {
            bool wasKilled = false;
            object objResult = null;
            return WaitKill(timeout, killTimeout, ref wasKilled, ref objResult);
        }

        public bool WaitKill(
            int timeout, 
            int killTimeout, 
            ref bool wasKilled)
        {
            object objResult = null;
            return WaitKill(timeout, killTimeout, ref wasKilled, ref objResult);
        }

        public bool WaitKill(
            int timeout, 
            int killTimeout, 
            ref bool wasKilled,
            ref object objResult)
        {
            bool result = Wait(timeout, ref objResult);
            wasKilled = false;

            if (!result)
            {
                // Set before Abort so FuncInThread recognises this abort and resets it.
                m_abort = true;
                m_thread.Abort();
                // wasKilled is true only if the aborted thread ends within killTimeout; otherwise
                // m_thread stays set and later starts report busy.
                wasKilled = m_thread.Join(killTimeout);
                if (wasKilled)
                {
                    m_thread = null;
                }
            }

            // False whenever the first wait timed out, even if the kill then succeeded.
            return result;
        }

        public int AsyncRunFunc(
            ThreadFunc func, 
            string threadName, 
            object arg)
        {
            // Wait(0) succeeds when no thread exists or the last one has finished, and it releases
            // that thread; a thread still running gives the busy code.
            if (!Wait(0))
            {
                return -134;    // busy
            }

            m_abort = false;
            m_arg = arg;
            m_func = func;

            // The fields are assigned before Start so the new thread reads this call's delegate
            // and argument.
            m_thread = new Thread(this.FuncInThread);
            m_thread.Name = threadName;
            m_thread.Start();

            return 0;
        }

        public int SyncRunFunc(
            ThreadFunc func, 
            string threadName, 
            int timeout, 
            object arg, 
            ref object objResult)
        {
            int threadResult = AsyncRunFunc(func, threadName, arg);
            if (threadResult < 0)
            {
                return threadResult;
            }

            // wait for thread to finish
            bool waitResult = Wait(timeout);
            if (!waitResult)
            {
                // On a timeout the thread keeps running and m_thread stays set.
                return -115;
            }

            if (objResult != null)
            {
                objResult = m_objResult;
            }

            return m_threadResult;
        }

        public int SyncRunFunc(
            ThreadFunc func, 
            string threadName, 
            int timeout, 
            int killTimeout, 
            object arg, 
            ref object objResult, 
            ref bool wasKilled)
        {
            int threadResult = AsyncRunFunc(func, threadName, arg);
            if (threadResult < 0)
            {
                return threadResult;
            }

            // wait for thread to finish
            bool waitResult = WaitKill(timeout, killTimeout, ref wasKilled, ref objResult);
            if (!waitResult)
            {       
                return -115;
            }

            // WaitKill has already copied objResult, so only the code is returned here.
            return m_threadResult;
        }

        public delegate int ThreadFunc(object arg, ref object result);

    }
}
