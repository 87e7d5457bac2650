/*
 * Runs a single TCP relay listener for CSOA requests as a BackgroundWorker. OnDoWork binds the
 * endpoint with retries, then loops posting one BeginAccept at a time and blocks on the static
 * allDone event until AcceptCallBack signals it. Each accepted client is read by ReadCallBack,
 * which reassembles "Qnntt"-headed chunks into the shared clientRequest builder and hands the
 * finished request to TaskZZCSOA. It then writes the answer back through Send in "Rnntt"-headed
 * chunks of at most 4000 characters. All progress and errors go out through ReportProgress, with
 * percent 0 for status lines and 99 for exceptions.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DalteVik.Helper;
using DalteVik.Task;

namespace DalteVik.Worker
{
    /// <summary>
    /// Receive state for WorkerLoopSocket: reads land in buffer 1024 bytes at a time and are
    /// appended to sb until the message is complete, while stopwatch bounds how long a client may
    /// take.
    /// </summary>
    class SocketStateObject
    {
        public const int BufferSize = 1024;
        public Socket workSocket = null;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
        public System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
    }
    /// <summary>
    /// The CSOA relay's receive state: a buffer for one chunk, its 5-character header ("Qnntt")
    /// and 4000 characters of request.
    /// </summary>
    class ESOASocketStateObject
    {
        /// <summary>
        /// Five header characters plus one full 4000-character chunk, so a whole chunk fits in one
        /// read.
        /// </summary>
        public const int BufferSize = 4005;
        public Socket workSocket = null;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
        public System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
    }
    public class WorkerEsoaSocket : BackgroundWorker
    {
        /// <summary>
        /// Sole instance handed out by GetWorkerESOASocket; the constructor is private, so every
        /// caller shares this worker.
        /// </summary>
        private static WorkerEsoaSocket _workerESOASocket = null;
        /// <summary>
        /// Request being reassembled across chunks; an instance field rather than per-connection
        /// state, replaced on every accept and after each completed request.
        /// </summary>
        private StringBuilder clientRequest;
        /// <summary>
        /// Signalled by AcceptCallBack so the OnDoWork loop can post the next BeginAccept; static,
        /// so it is shared by every instance of the class.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);
        private IPEndPoint endpoint = null;
        /// <summary>
        /// Count of requests between their last chunk arriving and the reply being written; used
        /// only as the T tag in CSOALog lines.
        /// </summary>
        static int NumberORequestProcessing = 0;
        public Boolean connected = false;
        /// <summary>
        /// Largest response slice per "R" frame, matching the 4000 payload characters in
        /// ESOASocketStateObject.BufferSize.
        /// </summary>
        private int _MAX_CHUNK_SIZE = 4000;

        private WorkerEsoaSocket(IPEndPoint endpoint)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            this.endpoint = endpoint;
        }

        /// <summary>
        /// Creates the worker on the first call and returns the same one afterwards. Later calls
        /// replace the endpoint only when the new port is non-zero, so passing port 0 keeps the
        /// previous endpoint; a replaced endpoint is used only by the next Bind in OnDoWork, not by
        /// a listener that is already running.
        /// </summary>
        public static WorkerEsoaSocket GetWorkerESOASocket(IPEndPoint endPoint)
        {
            if (_workerESOASocket == null)
            {
                _workerESOASocket = new WorkerEsoaSocket(endPoint);
                _workerESOASocket.WorkerSupportsCancellation = true;
                return _workerESOASocket;
            }
            else
            {
                //if the server change the port, we will use a new endpoint
                if (endPoint.Port != 0)
                    _workerESOASocket.endpoint = endPoint;

                return _workerESOASocket;
            }
        }

        /// <summary>
        /// Binds up to three times, 10 seconds apart, so a busy port can delay startup by about 30
        /// seconds before the last SocketException is rethrown into the outer catch, which stores
        /// the message in e.Result. After Listen the loop accepts one connection per pass;
        /// CancellationPending is checked only after allDone is set, that is after an accept has
        /// completed.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            Socket socket = null;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Exception last = null;
                int retries = 3;
                while (retries > 0)
                {
                    try
                    {
                        socket.Bind(endpoint);
                        EagleLog.Write("Binding CSOA to port " + endpoint.Port, EagleLog.LogEntryType.Debug);
                        retries = 0;
                        last = null;
                    }
                    catch (SocketException ex)
                    {
                        UpdateStatusException(ex);
                        this.UpdateStatus("esoa " + ex.Message);
                        retries--;
                        last = ex;
                        EagleLog.Write("CSOA: " + ex, EagleLog.LogEntryType.Exception);
                        Thread.Sleep(10000);
                    }
                }
                if (last != null)
                {
                    UpdateStatusException(last);
                    UpdateStatus(last.Message);
                    throw last;
                }
                // Backlog of 100 pending connections.
                socket.Listen(100);
                while (true)
                {
                    // Reset before BeginAccept so WaitOne blocks until this accept's callback
                    // runs, not because of an earlier Set.
                    allDone.Reset();
                    socket.BeginAccept(new AsyncCallback(AcceptCallBack), socket);
                    allDone.WaitOne();
                    //cancellation
                    if (CancellationPending)
                    {
                        UpdateStatus("Cancelled!");
                        e.Cancel = true;
                        e.Result = "Cancelled"; // cancellationMessage
                        EagleLog.Write("Closing CSOA connection on port " + endpoint.Port, EagleLog.LogEntryType.Debug);
                        socket.Close();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                string message = String.Format("OnDoWork Exception: {0}\r\n{1}", ex.Message, ex.StackTrace);
                e.Result = message; //  exceptionMessage;
                UpdateStatusException(ex);
                EagleLog.Write(message, EagleLog.LogEntryType.Exception);
            }
        }
        /// <summary>
        /// Sets allDone first so OnDoWork can post the next accept even if this connection fails.
        /// It then starts a fresh clientRequest for the new client and, unless cancellation is
        /// pending, begins the first receive into a new ESOASocketStateObject. A failure outside
        /// the receive start cancels the whole worker.
        /// </summary>
        private void AcceptCallBack(IAsyncResult ar)
        {
            try
            {
                allDone.Set();
                clientRequest = new StringBuilder();
                //allows cancellation
                if (this.CancellationPending)
                {
                    return;
                }
                Socket listener = (Socket)ar.AsyncState;
                Socket handler = listener.EndAccept(ar);
                // Create the state object.

                ESOASocketStateObject state = new ESOASocketStateObject();
                state.workSocket = handler;
                state.stopwatch.Start();
                // A client whose receive cannot start is dropped; the listener goes on.
                try
                {
                    handler.BeginReceive(state.buffer, 0, ESOASocketStateObject.BufferSize, 0, new AsyncCallback(ReadCallBack), state);
                }
                catch (Exception ex)
                {
                    UpdateStatusException(ex);
                    handler.Close();
                }
            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
                this.CancelAsync();
            }
        }
        /// <summary>
        /// Handles one completed read. A read starting with "Q" is parsed as chunk nn of tt: for
        /// "Q0203..." intSeqChunk is 2 and intChunks is 3, so the payload is added to clientRequest
        /// and more is read. When nn equals tt the request is complete and is either a disconnect
        /// command or forwarded to TaskZZCSOA. Text not starting with "Q", or a header with nn
        /// above tt, stays in state.sb and more is read. A zero-byte read posts no further receive.
        /// </summary>
        private void ReadCallBack(IAsyncResult ar)
        {
            try
            {
                String content = String.Empty;
                Int32 intSeqChunk;
                Int32 intChunks;
                String eSOAOutMessageChunked;
                String eSOAStatusMesage = String.Empty;

                ESOASocketStateObject state = (ESOASocketStateObject)ar.AsyncState;
                Socket handler = state.workSocket;
                int bytesRead = handler.EndReceive(ar);
                if (bytesRead > 0)
                {
                    // There might be more data, so store the data received so far.
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));
                    content = state.sb.ToString();
                    //Client sends "Qnntt" where nn=chunk number 01..99 and tt=total number of chunks, ex 02 / 10, then the message.
                    if (content.Substring(0, 1) == "Q")
                    {
                        // A number that does not parse leaves 0; a read shorter than five
                        // characters makes Substring throw, which the outer catch reports without
                        // posting another receive.
                        int.TryParse(content.Substring(1, 2), out intSeqChunk);
                        int.TryParse(content.Substring(3, 2), out intChunks);
                        //if content is Eagledisconnect, send a reply and close the CSOA connection
                        if (intSeqChunk == intChunks)
                        {
                            NumberORequestProcessing++;
                            // Only the part after the five-character header is kept.
                            clientRequest.Append(content.Substring(5));
                            String message = clientRequest.ToString();
                            if (intChunks == 1)
                            {
                                CSOALog.Write(
                                    String.Format("T{0}:Request = {1}", NumberORequestProcessing, message.Replace("\r\n", "")));
                            }
                            else
                            {
                                CSOALog.Write(
                                    String.Format("T{3}:Request ({0} of {1}) = {2}", intSeqChunk.ToString("00"),
                                        intChunks.ToString("00"), content.Replace("\r\n", ""), NumberORequestProcessing));

                            }
                            clientRequest.Clear();
                            clientRequest = new StringBuilder();
                            // Compared case-insensitively; the status from closing the CSOA
                            // connection is sent back without an R header, and the method returns
                            // without forwarding anything.
                            if (message.ToLower() == "eagledisconnect")
                            {
                                //close socket connection with CSOA
                                eSOAStatusMesage = TaskZZCSOA.CloseCSOAConnection();
                                //eSOAStatusMesage is Eagle Status Message 
                                CSOALog.Write(String.Format("Close connection status: {0}", eSOAStatusMesage));
                                Send(handler, eSOAStatusMesage);
                                return;
                            }
                            string eSOAOutMessage;

                            // The request is passed NUL-terminated.
                            eSOAOutMessage = TaskZZCSOA.SendCSOARequest(message + '\0');

                            // Ceiling division: a 9001-character response gives (9001 + 3999) /
                            // 4000 = 3 chunks; an empty response gives 0, so the loop sends
                            // nothing.
                            intChunks = (eSOAOutMessage.Length + (_MAX_CHUNK_SIZE - 1)) / _MAX_CHUNK_SIZE;
                            for (int y = 0; y < intChunks; y++)
                            {
                                // Characters left from this slice on, capped at 4000: for 9001 the
                                // slices are 4000, 4000 and 1001 long, sent as R0103, R0203 and
                                // R0303.
                                int length = eSOAOutMessage.Length - y * _MAX_CHUNK_SIZE;
                                if (length > _MAX_CHUNK_SIZE)
                                {
                                    length = _MAX_CHUNK_SIZE;
                                }
                                eSOAOutMessageChunked = eSOAOutMessage.Substring(y * _MAX_CHUNK_SIZE, length);
                                // Padded to two digits, mirroring the Qnntt request header.
                                eSOAStatusMesage = "R" + (y + 1).ToString("00") + intChunks.ToString("00");
                                if (intChunks == 1)
                                {
                                    CSOALog.Write(String.Format("T{1}:Response = {0}", eSOAOutMessage.Replace("\r\n", ""), NumberORequestProcessing));
                                }
                                else
                                {
                                    CSOALog.Write(
                                        String.Format("T{3}:Response ({0} of {1}) = {2}", (y + 1).ToString("00"),
                                            intChunks.ToString("00"), eSOAStatusMesage.Replace("\r\n", ""), NumberORequestProcessing));
                                }
                                eSOAStatusMesage = eSOAStatusMesage + eSOAOutMessageChunked;
                                // Each frame goes out as its own BeginSend, with no wait for the
                                // previous send to finish.
                                Send(handler, eSOAStatusMesage);
                            }
                            NumberORequestProcessing--;
                        }
                        else
                        {
                            if (intSeqChunk < intChunks)
                            {
                                CSOALog.Write(String.Format("T{3}:Request ({0} of {1}) = {2}", intSeqChunk.ToString("00"),
                                    intChunks.ToString("00"), content.Replace("\r\n", ""), NumberORequestProcessing));

                                // Header stripped as for the last chunk; the state is then
                                // replaced so the next chunk starts with an empty sb instead of
                                // being parsed together with this one.
                                clientRequest.Append(content.Substring(5));

                                // Get the rest of the data.
                                state = new ESOASocketStateObject();
                                state.workSocket = handler;
                                handler.BeginReceive(state.buffer, 0, ESOASocketStateObject.BufferSize, 0,
                                    new AsyncCallback(ReadCallBack), state);
                            }
                            else
                            {
                                // Not all data received (it is already in state.sb). Get more.
                                handler.BeginReceive(state.buffer, 0, ESOASocketStateObject.BufferSize, 0,
                                    new AsyncCallback(ReadCallBack), state);
                            }
                        }
                    }
                    else
                    {
                        // Not all data received (it is already in state.sb). Get more.
                        handler.BeginReceive(state.buffer, 0, ESOASocketStateObject.BufferSize, 0,
                            new AsyncCallback(ReadCallBack), state);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
            }
        }
        /// <summary>
        /// ASCII encoding turns characters outside that range into '?'. Completion is handled by
        /// SendCallBack; an error starting the send is only reported.
        /// </summary>
        private void Send(Socket handler, String data)
        {
            try
            {             // Convert the string data to byte data using ASCII encoding.
                byte[] byteData = Encoding.ASCII.GetBytes(data);

                // Begin sending the data to the remote device.
                handler.BeginSend(byteData, 0, byteData.Length, 0,
                    new AsyncCallback(SendCallBack), handler);
            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
            }
        }
        /// <summary>
        /// Completes a send and reports the byte count; it leaves the connection open.
        /// </summary>
        private void SendCallBack(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = handler.EndSend(ar);
                UpdateStatus(String.Format("Sent ESOA  {0} bytes to client.", bytesSent));

            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
            }
        }
        /// <summary>
        /// Percent 0 marks an ordinary status line, prefixed with "ESOA :" and a timestamp to the
        /// hundredth of a second.
        /// </summary>
        private void UpdateStatus(String Status)
        {
            ReportProgress(0, String.Format("ESOA : {0:yyyy-MM-dd HH:mm:ss.ff}\t{1}\t{2}", DateTime.Now, this.GetType().Name, Status));
        }
        /// <summary>
        /// Percent 99 marks an exception report. Any failure while reporting is swallowed, so
        /// callers in catch blocks never get a second exception from here.
        /// </summary>
        private void UpdateStatusException(Exception ex)
        {
            try
            {
                int percent = 99;
                string message = string.Format("ESOA : {0:yyyy-MM-dd HH:mm:ss.ff}\t{1}\tException: {2}\r\n{3}", DateTime.Now, this.GetType().Name, ex.Message, ex.StackTrace);
                ReportProgress(percent, message);
            }
            catch { }
        }
    }
}
