using System;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BelriTia {
   //-----------------------------
   // Comm class to send messages to server
   //-----------------------------
   [Serializable]
   public class PipeMsg {
      /// <summary>
      /// The whole message goes through BinaryFormatter, so every element of m_args must be
      /// serializable. m_args defaults to an empty array, not null.
      /// </summary>
      public int m_cmd;
      public object[] m_args = new Object[0];  // can be list of anything, such as float, string

      public PipeMsg() {
      }
      public PipeMsg(int cmd, object arg1) {
         m_cmd = cmd;
         m_args = new object[] { arg1 };
      }
      public PipeMsg(int cmd, object arg1, object arg2) {
         m_cmd = cmd;
         m_args = new object[] { arg1, arg2 };
      }
      public PipeMsg(int cmd, object arg1, object arg2, object arg3) {
         m_cmd = cmd;
         m_args = new object[] { arg1, arg2, arg3 };
      }
      public PipeMsg(int cmd, object arg1, object arg2, object arg3, object arg4) {
         m_cmd = cmd;
         m_args = new object[] { arg1, arg2, arg3, arg4 };
      }
   }

   //----------------------------------------------------------
   // This class is intended to be held as a static object by a Server.
   // It allows the server to be notified of connections & disconnects,
   // accept messages from the client, and can send messages back to the client.
   // No locking or thread safety is done here, because only support for one connection is provided
   // at a time.
   public class PipeReceiver {
      /// <summary>
      /// The states show where WaitForConnectionCallback is. Listen is accepted only in IDLE.
      /// </summary>
      public const int IDLE = 0;
      public const int INITIALIZING = 1;
      public const int WAIT_CONNECT = 2;
      public const int WAIT_MESSAGE = 3;
      public const int WAIT_CALLBACK = 4;

      public int m_state;
      public Util.CallbackO m_receiverCB;
      public string m_pipeName = "";
      public NamedPipeServerStream m_pipeReceiver;
      public BinaryFormatter m_formatter = new BinaryFormatter();

      public PipeReceiver() { }

      public PipeReceiver(string pipeBaseName, bool isServer, Util.CallbackO receiveCB) {
         // The server listens on "<base>Receiver" and the client on "<base>Sender". PipeSender
         // uses the opposite suffix, so each side sends into the other side's receiver.
         string pipeName = pipeBaseName + (isServer ? "Receiver" : "Sender");
         Listen(pipeName, receiveCB);
      }

      /// <summary>
      /// Can be called repeatedly. It returns the state to IDLE so Listen can be called again.
      /// </summary>
      public void PipeCleanUp() {
         m_pipeName = "";
         try {
            if (m_pipeReceiver != null) {
               m_pipeReceiver.Close();
               m_pipeReceiver.Dispose();
               m_pipeReceiver = null;
            }
         } catch { }
         m_state = IDLE;
      }

      public bool IsConnected() {
         if (m_pipeReceiver == null) return false;
         return m_pipeReceiver.IsConnected;
      }

      public void SetCallback(Util.CallbackO receiverCB) {
         m_receiverCB = receiverCB;
      }

      //---------------------------
      // Function to call to make this object start listening for connections
      public int Listen(string pipeName, Util.CallbackO receiverCB) {
         if (m_state != IDLE) return ERR.RErr(-1, "PipeServer.ListenForClient error: pipe busy");

         try {
            m_state = INITIALIZING;
            m_receiverCB = receiverCB;
            m_pipeName = pipeName;
            // Allows one server instance (one client at a time), in message mode, with access
            // limited by CreateCurrentUserPipeSecurity.
            m_pipeReceiver = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous,
                                                       0, 0, CreateCurrentUserPipeSecurity());
            // WaitForConnectionCallback, and every message callback after it, runs on a
            // thread-pool thread rather than the caller's thread.
            m_pipeReceiver.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallback), m_pipeReceiver);
         } catch (Exception e) {
            PipeCleanUp();
            return ERR.RErr(-1, "PipeServer.ListenForClient error: " + e.ToString());
         }
         return 0;
      }


      // Only processes running under the same user account may connect to the pipe.
      private static PipeSecurity CreateCurrentUserPipeSecurity() {
         PipeSecurity pipeSecurity = new PipeSecurity();
         using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
            pipeSecurity.AddAccessRule(new PipeAccessRule(identity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
         }
         return pipeSecurity;
      }

      private void WaitForConnectionCallback(IAsyncResult iar) {
         try {
            m_state = WAIT_CONNECT;
            m_pipeReceiver.EndWaitForConnection(iar);
            // Reads messages one at a time. The next read starts only after m_receiverCB returns.
            // A read failure, including the client closing the pipe, ends the loop through
            // PipeCleanUp.
            do {
               m_state = WAIT_MESSAGE;
               object obj = m_formatter.Deserialize(m_pipeReceiver);
               m_state = WAIT_CALLBACK;
               m_receiverCB(obj);
            } while (m_state != IDLE); // yes, the above field might set this to IDLE
         } catch (Exception) {
            PipeCleanUp();
         }
      }

   }


   //----------------------------------------------------------
   // This class connects to a PipeReceiver and sends messages to it.
   // No locking or thread safety is done here, because only support for one connection is provided
   // at a time.
   public class PipeSender {
      public const int IDLE = 0;
      public const int CONNECTING = 10;
      public const int CONNECTED = 11;
      public const int WAIT_RECEIVER_GET_MESSAGE = 12;

      public int m_state;
      public string m_pipeName = "";
      public NamedPipeClientStream m_pipeSender;
      public BinaryFormatter m_formatter = new BinaryFormatter();

      public PipeSender() { }
      public PipeSender(string pipeBaseName, bool isServer, int msTimeOut) {
         string pipeName = pipeBaseName + (isServer ? "Sender" : "Receiver");
         ConnectToReceiver(pipeName, msTimeOut);
      }

      public void PipeCleanUp() {
         m_pipeName = "";
         try {
            if (m_pipeSender != null) {
               m_pipeSender.Close();
               m_pipeSender.Dispose();
               m_pipeSender = null;
            }
         } catch { }
         m_state = IDLE;
      }

      public bool IsConnected() {
         if (m_pipeSender == null) return false;
         return m_pipeSender.IsConnected;
      }


      /// <summary>
      /// Blocks up to timeOut ms. A timeout or any other failure closes the stream and leaves the
      /// state IDLE.
      /// </summary>
      public int ConnectToReceiver(string pipeName, int timeOut) {
         if (m_state != IDLE) return ERR.RErr(-1, "PipeMgr.ConnectToReceiver error: pipe busy");

         try {
            m_state = CONNECTING;
            m_pipeName = pipeName;
            m_pipeSender = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            m_pipeSender.Connect(timeOut);
            m_state = CONNECTED;
         } catch (Exception e) {
            PipeCleanUp();
            return ERR.RErr(-1, "PipeMgr.ConnectToReceiver error: " + e.ToString());
         }
         return 0;
      }

      /// <summary>
      /// Blocks in WaitForPipeDrain until the receiver has read the message. Any failure closes the
      /// pipe, so the caller must reconnect before sending again.
      /// </summary>
      public int SendMsg(object obj) {
         if (m_state != CONNECTED) return ERR.RErr(-1, "PipeMgr.SendMsg error: not connected to receiver.");

         try {
            m_formatter.Serialize(m_pipeSender, obj);
            m_pipeSender.Flush();
            m_state = WAIT_RECEIVER_GET_MESSAGE;
            m_pipeSender.WaitForPipeDrain();
            m_state = CONNECTED; 
         } catch (Exception) {
            PipeCleanUp();
            return ERR.RErr(-1, "PipeMgr.SendMsg: error sending message");
         }
         return 0;
      }
   }

   //---------------------------------------------
   // A class to allow an application to both Server and Client
   // use the same mechanism to send messages between applications
   public class PipeMgr {
      /// <summary>
      /// Volatile because another thread (e.g. via SetTaskDone) sets these while SendTaskMsg polls
      /// them.
      /// </summary>
      public volatile bool m_taskDone;
      public volatile bool m_abort;

      PipeSender m_pipeSender;

      PipeReceiver m_pipeReceiver;

      public PipeMgr() { }

      /// <summary>
      /// Errors from this constructor are visible only through ERR.m_errorCode.
      /// </summary>
      public PipeMgr(string pipeBaseName, bool isServer, Util.CallbackO CB, int msConnectTimeOut) {
         Connect(pipeBaseName, isServer, CB, msConnectTimeOut);
      }

      ~PipeMgr() {
         Disconnect();
      }

      // isServer == true means, run this end as server, which means that the pipe names
      // end with Sender or receiver relative to  this end vs server or the client's end.
      public int Connect(string pipeBaseName, bool isServer, Util.CallbackO CB, int msTimeOut) {
         // The nested constructors report failure only through ERR.m_errorCode, so it is cleared
         // first and checked after each one.
         ERR.m_errorCode = 0;
         Disconnect();
         m_pipeReceiver = new PipeReceiver(pipeBaseName, isServer, CB);
         if (ERR.m_errorCode < 0) return ERR.m_errorCode;

         // The sender waits up to a fixed 10 s for the other side's receiver, separately from
         // msTimeOut.
         m_pipeSender = new PipeSender(pipeBaseName, isServer, 10000);
         if (ERR.m_errorCode < 0) return ERR.m_errorCode;

         // Also waits until the other side's sender has connected to this receiver, polling every
         // 1 ms.
         MyTimeout timeOut = new MyTimeout(msTimeOut);
         while (true) {
            if (IsConnected()) return 0;
            if (timeOut.Expired()) return ERR.RErr(-115, "PipeMgr: Connect timed out");
            Util.Sleep(1);
         }
      }

      //---------------------------
      public void Disconnect() {
         if (m_pipeReceiver != null) m_pipeReceiver.PipeCleanUp();
         if (m_pipeSender != null) m_pipeSender.PipeCleanUp();
      }

      public bool IsConnected() {
         if (m_pipeSender == null || m_pipeReceiver == null) return false;
         return m_pipeSender.IsConnected() && m_pipeReceiver.IsConnected();
      }

      public int SendMsg(object obj) {
         if (!IsConnected()) return ERR.RErr(-1, "PipeMgr.SendMsg: no client connection");
         return m_pipeSender.SendMsg(obj);
      }

      // SendTaskMsg --  because this is a pipeline, it blocks and waits for the task to complete.
      public int SendTaskMsg(object obj, int msTimeOut) {
         // The flags are reset before sending, so a completion that arrives quickly is not wiped
         // out afterwards.
         m_taskDone = false;
         m_abort = false;
         int err = SendMsg(obj);
         if (err < 0) return err;

         MyTimeout timeOut = new MyTimeout(msTimeOut);
         while (!m_taskDone) {
            if (!IsConnected()) return ERR.RErr(-1, "SendTaskMsg: communication channel closed unexpectedly");
            if (timeOut.Expired()) return ERR.RErr(-115, "SendTaskMsg: timeout waiting for server to complete");
            if (m_abort) return ERR.RErr(-114, "SendTaskMsg: aborted");
            Util.SleepDoEvents(1);
         }
         return 0;
      }

      /// <summary>
      /// Setting this to true ends the wait loop in SendTaskMsg.
      /// </summary>
      public void SetTaskDone(bool done) { m_taskDone = done; }
   }
}
