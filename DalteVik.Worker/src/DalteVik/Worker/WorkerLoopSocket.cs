/*
 * Listens on a TCP endpoint and turns each client's NUL-terminated ASCII message into a
 * TaskListMessage placed on TaskListQueue for another thread to process. OnDoWork binds with
 * retries, posts the first BeginAccept and then only polls for cancellation once a second; each
 * AcceptCallback posts the next accept, so accepts chain without a wait handle. ReadCallback
 * collects a client's bytes in a SocketStateObject until a trailing NUL arrives or 10 seconds have
 * passed since the accept, then closes that connection. The finally block closes the listener when
 * OnDoWork ends.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DalteVik.Task;

namespace DalteVik.Worker
{
    public class WorkerLoopSocket : BackgroundWorker
    {
        private IPEndPoint endPoint = null;
        public WorkerLoopSocket(IPEndPoint EndPoint)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            this.endPoint = EndPoint;
        }
        /// <summary>
        /// Three bind attempts 10 seconds apart; if all fail the last SocketException goes to the
        /// catch, which puts the message in e.Result. Closing the listener in finally also
        /// completes any pending BeginAccept, so its callback's EndAccept throws and is reported
        /// unless cancellation is pending.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            Socket listenerSocket = null;
            try
            {
                listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Exception last = null;
                int retries = 3;
                while (retries > 0)
                {
                    try
                    {
                        listenerSocket.Bind(endPoint);
                        retries = 0;
                        last = null;
                    }
                    catch (SocketException ex)
                    {
                        retries--;
                        last = ex;
                        Thread.Sleep(10000);
                    }
                }
                if (last != null)
                    throw last;

                listenerSocket.Listen(100);
                UpdateStatus("Waiting for connections...");
                listenerSocket.BeginAccept(new AsyncCallback(AcceptCallback), listenerSocket);
                //cancellation
                while (true)
                {
                    // Polled once a second, so cancellation can take up to a second to be noticed.
                    Thread.Sleep(1000);
                    if (CancellationPending)
                    {
                        this.UpdateStatus("Cancelled!");
                        e.Cancel = true;
                        e.Result = "Cancelled"; // cancellationMessage
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                string message = String.Format("OnDoWork Exception: {0}\r\n{1}", ex.Message, ex.StackTrace);
                e.Result = message; //  exceptionMessage;
                UpdateStatusException(ex);
            }
            finally
            {
                if (listenerSocket != null)
                {
                    listenerSocket.Close();
                }
            }
        }
        /// <summary>
        /// Checks cancellation before EndAccept, starts the first 1024-byte receive for the new
        /// client and then re-arms the listener, so one accept stays outstanding. Returning on
        /// cancellation leaves no accept pending. An error outside the receive start, such as
        /// EndAccept on a closed listener, cancels the worker.
        /// </summary>
        private void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                //allows cancellation
                if (this.CancellationPending)
                {
                    return;
                }
                // Get the socket that handles the client request.
                Socket listener = (Socket)ar.AsyncState;
                Socket handler = listener.EndAccept(ar);
                // Create the state object.
                SocketStateObject state = new SocketStateObject();
                state.workSocket = handler;
                state.stopwatch.Start();
                // A client whose receive cannot start is dropped; the listener goes on.
                try
                {
                    handler.BeginReceive(state.buffer, 0, SocketStateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                }
                catch (Exception ex)
                {
                    UpdateStatusException(ex);
                    handler.Close();
                }
                listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
                this.CancelAsync();
            }
        }
        /// <summary>
        /// Appends each read to state.sb as ASCII and tests all text so far for a trailing NUL, so
        /// a message may be split over any number of reads: "ab" then "c\0" yields the message
        /// "abc". Until the NUL arrives, reads are re-posted while the stopwatch started at accept
        /// shows under 10000 ms; after that the connection is closed. Zero-byte reads follow the
        /// same timeout rule.
        /// </summary>
        private void ReadCallback(IAsyncResult ar)
        {
            Socket handler;
            try
            {
                // Retrieve the state object and the handler socket
                // from the asynchronous state object.
                SocketStateObject state = (SocketStateObject)ar.AsyncState;
                handler = state.workSocket;
                try
                {
                    String content = String.Empty;

                    // Read data from the client socket.
                    int bytesRead = handler.EndReceive(ar);

                    if (bytesRead > 0)
                    {
                        // There  might be more data, so store the data received so far.
                        state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                        // Check for end-of-file tag. If it is not there, read
                        // more data.
                        content = state.sb.ToString();
                        if (content.EndsWith("\0"))
                        {
                            UpdateStatus(String.Format("Read {0} bytes from socket:\r\n{1}", content.Length, content));
                            // Drops only the trailing NUL.
                            string message = content.Remove(content.Length - 1);
                            // A failure building or enqueuing the message is reported, and the
                            // connection is still closed below.
                            try
                            {
                                //--->data is added to internal  queue and will be processed by other thread
                                TaskListMessage taskListMessage = new TaskListMessage(message);
                                Task.TaskListQueue.Enqueue(taskListMessage);
                            }
                            catch (Exception ex)
                            {
                                UpdateStatus(String.Format("Exception:\r\n{0}", ex.ToString()));
                            }
                            // The whole message is in: the client's connection is done with.
                            handler.Shutdown(SocketShutdown.Both);
                            handler.Close();
                        }
                        else
                        {
                            // Elapsed time counts from the accept, not from the last read, so a
                            // client is cut off 10 seconds after connecting whatever its progress.
                            if (state.stopwatch.ElapsedMilliseconds < 10000)
                            {
                                handler.BeginReceive(state.buffer, 0, SocketStateObject.BufferSize, 0,
                                    new AsyncCallback(ReadCallback), state);
                            }
                            else
                            {
                                UpdateStatus(String.Format("Timeout while reading bytes from socket", content.Length, content));
                                handler.Shutdown(SocketShutdown.Both);
                                handler.Close();
                            }
                        }
                    }
                    else
                    {
                        if (state.stopwatch.ElapsedMilliseconds < 10000)
                        {
                            handler.BeginReceive(state.buffer, 0, SocketStateObject.BufferSize, 0,
                                new AsyncCallback(ReadCallback), state);
                        }
                        else
                        {
                            UpdateStatus(String.Format("Timeout waiting to read bytes from socket", content.Length, content));
                            handler.Shutdown(SocketShutdown.Both);
                            handler.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception here or else close the connection ...
                    UpdateStatusException(ex);
                    // handler was set before the inner try, so it can be closed here.
                    handler.Close();
                }
            }
            catch (Exception ex)
            {
                // Covers failures before handler is known, where no connection can be closed.
                UpdateStatusException(ex);
            }
        }
        /// <summary>
        /// Unlike the receive path, a send ends the connection: SendCallback shuts the socket down
        /// once the data is written.
        /// </summary>
        private void Send(Socket handler, String data)
        {
            try
            {             // Convert the string data to byte data using ASCII encoding.
                byte[] byteData = Encoding.ASCII.GetBytes(data);
                handler.BeginSend(byteData, 0, byteData.Length, 0,new AsyncCallback(SendCallback), handler);
            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = handler.EndSend(ar);
                UpdateStatus(String.Format("Sent {0} bytes to client.", bytesSent));
                // Each Send is therefore the last write on its connection.
                handler.Shutdown(SocketShutdown.Both);
                handler.Close();

            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
            }
        }


        /// <summary>
        /// Percent 0 marks a status line and 99 in UpdateStatusException marks an exception; these
        /// lines carry no "ESOA :" prefix.
        /// </summary>
        private void UpdateStatus(String Status)
        {
            ReportProgress(0, String.Format("{0:yyyy-MM-dd HH:mm:ss.ff}\t{1}\t{2}", DateTime.Now, this.GetType().Name, Status));
        }
        /// <summary>
        /// Reporting errors are swallowed, so callers in catch blocks never get a second exception
        /// from here.
        /// </summary>
        private void UpdateStatusException(Exception ex)
        {
            try
            {
                int percent = 99;
                string message = string.Format("{0:yyyy-MM-dd HH:mm:ss.ff}\t{1}\tException: {2}\r\n{3}", DateTime.Now, this.GetType().Name, ex.Message, ex.StackTrace);
                ReportProgress(percent, message);
            }
            catch { }
        }
    }
}
