/*
 * Starts an external executable with each argument quoted, can wait for it with or without a
 * timeout, and kills it on demand. With killOnExit set, it also kills it when the wrapper is
 * finalized. The process handle is disposed and cleared after a kill or a confirmed exit, so later
 * calls do nothing.
 */
using System.Diagnostics;
using System.IO;

namespace BelriTia {
   //--------------------
   public class MyProcess {
      Process m_process;
      bool m_killOnExit;

      public MyProcess(bool killOnExit) { m_killOnExit = killOnExit; }
      ~MyProcess() { if (m_killOnExit) KillProcess(); }

      public int StartProcess(string fn, params string[] args) {
         string argsText = "";
         if (args != null) {
            // Each argument is wrapped in quotes with inner quotes escaped, so a"b becomes "a\"b"
            // followed by a space.
            for (int i = 0; i < args.Length; i++) argsText += "\"" + args[i].Replace("\"", "\\\"") + "\" ";
         }

         if (!File.Exists(fn)) return ERR.RErr(-105, "StartProcess: can't find file " + fn);

         m_process = new Process();
         m_process.StartInfo.FileName = fn;
         m_process.StartInfo.Arguments = argsText;
         if (!m_process.Start()) return ERR.RErr(-1, "StartProcess: can't start process " + fn);

         return 0;
      }

      public void KillProcess() {
         if (m_process == null) return;
         try {
            if (!m_process.HasExited) m_process.Kill();
            m_process.Dispose();
            m_process = null;
         } catch { };
      }

      // msTimeout == 0:   wait forever
      public bool WaitForExit(int msTimeout) {
         if (m_process == null) return true;
         bool exited = true;

         // A zero timeout blocks until exit, so exited stays true and the handle is always
         // released.
         if (msTimeout == 0) m_process.WaitForExit();
         else exited = m_process.WaitForExit(msTimeout);

         if (exited) { m_process.Dispose(); m_process = null; }
         return exited;
      }
   }
}
