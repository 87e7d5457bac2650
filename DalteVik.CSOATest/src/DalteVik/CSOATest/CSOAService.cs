/*
 * Sends a request to the order service over TCP and waits for its chunked answer. send splits the
 * text into frames of at most 4000 characters, each behind a five-character Q header, and sends
 * each one with BeginSend before waiting on sendDone. It then starts Receive and blocks on
 * receiveDone. ReceiveCallback rebuilds the answer from R-headed frames in serverResponse and
 * hands it to the callback before setting receiveDone. The callback, error holder, answer buffer
 * and events belong to the instance, so sends on two instances do not mix.
 */
namespace DalteVik.CSOATest {
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using DalteVik.Helper;

    /// <summary>
    /// Holds the state of one read. The 4005-byte buffer fits five header characters plus the
    /// 4000-character request chunk limit, and sb gathers the decoded text of every read that
    /// reuses this object.
    /// </summary>
    public class StateObject {

        // Size of receive buffer
        public const int BufferSize = 4005;

        // Client socket.
        public Socket workSocket = null;
        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();

        public Stopwatch stopwatch = new Stopwatch();

    }

    /// <summary>
    /// EagleException collects error text. Most handlers append to it, so text from several
    /// failures builds up until a new CSOAService replaces the holder.
    /// </summary>
    public class CSOAResponse
    {
        string _request;
        string _response;
        string _EagleException;
        public string Request { get => _request; set => _request = value; }
        public string Response { get => _response; set => _response = value; }
        public string EagleException { get => _EagleException; set => _EagleException = value; }
    }

    public class CSOAService : IDisposable {

        Action<string> callback;
        /// <summary>
        /// Each instance writes its errors into its own holder.
        /// </summary>
        CSOAResponse response = null;

        /// <summary>
        /// Gathers payloads across response frames. It is replaced after the last frame so that the
        /// next exchange starts empty.
        /// </summary>
        private StringBuilder serverResponse = new StringBuilder();
        /// <summary>
        /// Data characters per frame; with the five-character header, a frame is at most 4005
        /// characters.
        /// </summary>
        int _MAX_CHUNK_SIZE = 4000;

        Socket client = null;
        IPEndPoint remoteEP = null;

        // ManualResetEvent instances signal completion.
        private ManualResetEvent connectDone =
            new ManualResetEvent(false);
        private ManualResetEvent sendDone =
            new ManualResetEvent(false);
        private ManualResetEvent receiveDone =
            new ManualResetEvent(false);
       
       
        bool disposed;
        public CSOAService()
        {
            response = new CSOAResponse();

        }

        /// <summary>
        /// Blocks the caller until the answer is in. updateCallBack is stored in the instance's
        /// callback and later receives the full response, a session message or error text.
        /// </summary>
        public void send(String data, Action<string> updateCallBack) {
            try {
                callback = updateCallBack;

                EagleConfiguration config = new EagleConfiguration();
                String ChunkData;
                string chunkStr = string.Empty;

                // An empty ClientIP setting falls back to loopback. A value that IPAddress.Parse
                // cannot read throws FormatException, and the SocketException handler below does
                // not catch it.
                string ClientIP = config.Get3appsValue("CSOA", "ClientIP", String.Empty);
                remoteEP = new IPEndPoint(String.IsNullOrEmpty(ClientIP) ? IPAddress.Loopback : IPAddress.Parse(ClientIP), config.GetCSOAHostPort());

                // A socket left from an earlier send on this instance is closed before a new
                // connection is made.
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
                    
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);


                client.Connect(remoteEP);
                // Uses ceiling division. For example, 9000 characters give (9000 + 3999) / 4000 =
                // 3 frames of 4000, 4000 and 1000 characters. Empty data gives 0 frames, so
                // nothing is sent, but a receive is still started.
                int CountChunks = (data.Length + _MAX_CHUNK_SIZE - 1) / _MAX_CHUNK_SIZE;
		
                for (int i = 0; i < CountChunks; i++)
                {
                    int currSize = data.Length - i * _MAX_CHUNK_SIZE;
                    if (currSize > _MAX_CHUNK_SIZE)
                    {
                        currSize = _MAX_CHUNK_SIZE;
                    }

                    ChunkData = data.Substring(i * _MAX_CHUNK_SIZE, currSize);

                    // Both branches build the same header: Q, then the one-based frame number and
                    // the frame count as two digits each, for example Q0203 for the second of
                    // three. Counts above 99 print with three digits and make the header longer.
                    if (i + 1 < CountChunks)
                    {
                         chunkStr = String.Format("Q{0}{1}", (i + 1).ToString("00"), CountChunks.ToString("00")); //MORE
                    }
                    else
                    {
                        chunkStr = String.Format("Q{0}{1}", (i + 1).ToString("00"), CountChunks.ToString("00"));   //NO MORE
                    }

                    chunkStr += ChunkData;


                    
                    // Send test data to the remote device.
                    if(client != null && !client.Connected){

                        // This is only logged; the send below is still attempted.
                        CSOALog.Write("CSOA: Client socket is not connected while sending");

                        
                        
                    }
                    sendDone.Reset();
                    Send(client, chunkStr);
                    // SendCallBack sets sendDone once EndSend completes, and so does a failed
                    // send, whose error the receive then reports.
                    sendDone.WaitOne();
                }

                

                // Receive the response from the remote device.
                if (client != null && !client.Connected)
                {

                    // This is only logged; the receive below is still started.
                    CSOALog.Write("CSOA: Client socket is not connected while receiving");



                }
                // Receive returns at once. The wait lasts until ReceiveCallback sets receiveDone
                // after the last frame or a session message.
                receiveDone.Reset();
                Receive(client);
                receiveDone.WaitOne();


            }

            
            catch (SocketException e)
            {
                //Set Error details in response objects
                response.EagleException += e.SocketErrorCode + ". \n"+ e.Message;
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.Message));
                CSOALog.Write(string.Format("CSOA Exception: {0}", e.StackTrace));

                // The error text is passed to the callback in place of a response. Because it is
                // not XML, HasError reports it as an error.
                callback(response.EagleException);
                
            }
			
        }
		
		//Invoke receive function asynchroniously
        private void Receive(Socket client)
        {
           
            try
            {
                
                // A fresh state object gives this read its own buffer and its own text
                // accumulator.
                StateObject state = new StateObject();
                state.workSocket = client;
                // Begin receiving the data from the remote device.
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                response.EagleException += e.Message + ". \n";
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.Message));
                CSOALog.Write(string.Format("CSOA Exception: {0}", e.StackTrace));

                callback(response.EagleException);
                receiveDone.Set();
            }
        }
		
		//Handle received data asynchroniously
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                state.stopwatch.Start();
                Socket clientSocket = state.workSocket;
                String concateReadbleResponce = string.Empty;

                String ReadbleResponce = string.Empty;
                //---------Receive Data-------------
                SocketError errorCode;
                // A read that completes with an error code is handled like a closed connection:
                // the zero-byte branch processes whatever text has been gathered so far.
                int bytesRead = clientSocket.EndReceive(ar, out errorCode);

                if (errorCode != SocketError.Success)
                {
                    bytesRead = 0;
                }

				
                if (bytesRead > 0)
                {
                    // The bytes are decoded as ASCII and appended to state.sb, so reads that reuse
                    // this state build up one string.
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));


                    concateReadbleResponce = state.sb.ToString();
                    // A response frame starts with R, then the frame number and frame count as two
                    // digits each, then data from the sixth character on. A frame before the last
                    // carries 4000 characters of data, so R0102 with 4000 characters followed by
                    // R0202def yields those characters and def.
                    if (concateReadbleResponce.Substring(0, 1) == "R") // Get partially formed next chunk
                    {
                        int min = 0;
                        int max = 1;
                        // A read may end inside a frame or hold more than one: each whole frame
                        // before the last is taken off the front, and a part of one waits for the
                        // next read. If a field does not parse, TryParse leaves 0. When both fields
                        // fail, 0 equals 0 and the frame is treated as the last one.
                        while (concateReadbleResponce.Length >= 5)
                        {
                            int.TryParse(concateReadbleResponce.Substring(1, 2), out min);
                            int.TryParse(concateReadbleResponce.Substring(3, 2), out max);
                            if (min == max || concateReadbleResponce.Length < StateObject.BufferSize)
                                break;
                            serverResponse.Append(concateReadbleResponce.Substring(5, StateObject.BufferSize - 5));
                            concateReadbleResponce = concateReadbleResponce.Substring(StateObject.BufferSize);
                            min = 0;
                            max = 1;
                        }
                        //Check If the last Chunk came
                        if (min == max)
                        {

                            serverResponse.Append(concateReadbleResponce.Substring(5));

                            ReadbleResponce = serverResponse.ToString();
                            serverResponse = new StringBuilder();

                            Console.WriteLine("Response = " + ReadbleResponce);


                            serverResponse = new StringBuilder();
                            // The callback runs on this I/O thread before receiveDone is set, so
                            // send stays blocked until the callback returns.
                            callback(ReadbleResponce);
                            //Response arived
                            receiveDone.Set();


                        }
                        else//Receive further chunk
                        {
                            // Get the rest of the data.
                            state = new StateObject();
                            // The next read goes into a new state object that starts with the
                            // part of a frame already in, so the frame's header is at position 0.
                            state.workSocket = clientSocket;
                            state.sb.Append(concateReadbleResponce);
                            clientSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None,
                            new AsyncCallback(ReceiveCallback), state);
                        }
                    }
                    else // Another message is received
                    {
                        // Text that does not start with R and contains closed, in any case, is
                        // passed on as a session message and ends the wait. Any other text keeps
                        // the same state, so the next read is appended to it.
                        if (concateReadbleResponce.ToLower().Contains("closed"))
                        {
                            CSOALog.Write(string.Format("CSOA session message received : {0}", concateReadbleResponce));

                            callback(concateReadbleResponce);
                            receiveDone.Set();
                        }
                        else  clientSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                                new AsyncCallback(ReceiveCallback), state);
                    }
                }
                else
                {
                    // Zero bytes means the connection ended or the read failed. The text gathered
                    // so far is parsed the same way as above. If it is empty, not an R frame or
                    // not the last frame, no answer can come, and that is reported.
                    concateReadbleResponce = state.sb.ToString();

                    if (!string.IsNullOrEmpty(concateReadbleResponce) && concateReadbleResponce.Substring(0, 1) == "R") // Get partially formed next chunk
                    {
                        int min;
                        int.TryParse(concateReadbleResponce.Substring(1, 2), out min);
                        int max;
                        int.TryParse(concateReadbleResponce.Substring(3, 2), out max);
                        //Check If the last Chunk came
                        if (min == max)
                        {

                            serverResponse.Append(concateReadbleResponce.Substring(5));

                            ReadbleResponce = serverResponse.ToString();
                            serverResponse = new StringBuilder();


                            serverResponse = new StringBuilder();
                            callback(ReadbleResponce);
                            //Response arived
                            receiveDone.Set();


                        }
                        else
                        {
                            serverResponse = new StringBuilder();
                            AnswerLost();
                        }
                    }
                    else
                    {
                        AnswerLost();
                    }


                }
            }
            catch (SocketException e)
            {
                //Form error details String. 
                

                response.EagleException = e.Message + ". " + e.SocketErrorCode;
                // The error ends the wait and goes to the callback.
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.Message));
                CSOALog.Write(string.Format("CSOA Exception: {0}", e.StackTrace));
                CSOALog.Write(string.Format("CSOA Exception: {0}", e.ErrorCode));
                callback(response.EagleException);
                receiveDone.Set();

            }
            catch (Exception e)
            {
				//Form error details String.
				response.EagleException += e.Message;
                // Other failures, such as a frame too short to parse, are appended and passed to
                // the callback.
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.Message));
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.StackTrace));
                callback(response.EagleException);
                receiveDone.Set();

            }
        }

        // The connection ended before the answer was whole: the caller is told and the wait ends.
        private void AnswerLost()
        {
            response.EagleException += "The connection ended before the answer was complete. \n";
            CSOALog.Write("CSOA Exception : The connection ended before the answer was complete.");
            callback(response.EagleException);
            receiveDone.Set();
        }



		//Invoke send function asynchroniously
        private void Send(Socket client, String data)
        {
            // Convert the string data to byte data using ASCII encoding.
            byte[] byteData = Encoding.ASCII.GetBytes(data);

            // Begin sending the data to the remote device.
            try
            {
                // Completion arrives in SendCallBack with the socket as state. Errors thrown while
                // starting the send are logged and kept, and sendDone is set for them too.
                client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallBack), client);
            }
            catch(SocketException e)
            {
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.Message));
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.StackTrace));
                response.EagleException += e.Message + ". \n";
                sendDone.Set();
            }
                
            catch(Exception e)
            {
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.Message));
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.StackTrace));
                response.EagleException += e.Message + ". \n";
                sendDone.Set();
            }
                
            

        }

        private void SendCallBack(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);
                // Releases the wait in send for this frame.
                sendDone.Set();
            }
            catch(Exception e)
            {
                CSOALog.Write(string.Format("CSOA Exception ; {0}", e.Message));
                CSOALog.Write(string.Format("CSOA Exception : {0}", e.StackTrace));
                response.EagleException += e.Message;
                sendDone.Set();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (client != null)
                    {
                        // Shuts down both directions of a connected socket before closing. The
                        // disposed flag makes later calls do nothing.
                        if (client.Connected)
                            client.Shutdown(SocketShutdown.Both);
                        client.Close();
                        client.Dispose();
                        client = null;
                    }

                }

                disposed = true;
            }
        }
    }
}
