/*
 * Splits outgoing text into chunks of at most 4000 characters and puts a fixed-format preamble,
 * carrying the chunk number and total, in front of each one. The chunks are sent one at a time
 * over the connection held by the service. The code then reads the reply's leading header and, if
 * that announces more parts, requests each remaining part and appends it. ServiceFactory chooses
 * between the queue-style service and the CSOA service, both built around one connection passed
 * in. Both services refuse messages that need more than ten chunks. A preview method builds the
 * same kind of chunked preambles for display without sending anything.
 */
namespace DalteVik.Catapult
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Wraps a connection in one of the two services; the argument is not checked here, so a null
    /// connection fails only when Transmit runs.
    /// </summary>
    public class ServiceFactory
    {
        public static IZZService GetService(EagleTcp etcp)
        {
            return new ZZService(etcp);
        }

        public static IZZService GetZZServiceCSOA(EagleTcp etcp)
        {
            return new ZZServiceCSOA(etcp);
        }
    }
    
    /// <summary>
    /// Provides the interface to the Catapult side of things
    /// </summary>
    internal class ZZService : IZZService
    {
        #region Globals

		#region Encoding

		/// Hold a reference to the ansi encoding definition
		private static System.Text.Encoding _ansiEncoding = System.Text.Encoding.Default;

        #endregion

        /// <summary>
        /// Chunk size in characters. The chunk count is (length + 3999) / 4000, so 9500 characters
        /// give 3 chunks of 4000, 4000 and 1500, and the ten-chunk cap allows at most 40000
        /// characters.
        /// </summary>
        private int _MAX_CHUNK_SIZE = 4000;

        private EagleTcp eagleTCP = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so this service can only be created with a connection.
        /// </summary>
        private ZZService() { }
        public ZZService(EagleTcp etcp)
        {
            eagleTCP = etcp;
        }
        #endregion

        #region Implementation of IZZService

        /// <summary>
        /// Returns true only when every outgoing chunk was sent and the reply is at least four
        /// characters long. The response out value is overwritten by each send, so only the reply
        /// to the last chunk is parsed for follow-up parts. An empty message gives zero chunks,
        /// sends nothing and returns false through the length check.
        /// </summary>
        public bool Transmit(string message, out string response, bool binary, AvailableCommands request, out string rawPreamble)
        {
            response = "";
            rawPreamble = "";

            string systemResponseCode = "", errorFlag = "";
            string chunk = "", cmd;
            int msgLength = message.Length, curChunk = 0, totalChunks = ((msgLength + (_MAX_CHUNK_SIZE - 1)) / _MAX_CHUNK_SIZE);
            if (totalChunks > 10)
            {
                // Too much data
                return false;
            }

            // Split the message into chunks (max size == MAX_CHUNK_SIZE).
            for (curChunk = 0; curChunk < totalChunks; curChunk++)
            {
                // Calculate size of this chunk
                int curLength = msgLength - curChunk * _MAX_CHUNK_SIZE;
                if (curLength > _MAX_CHUNK_SIZE)
                {
                    curLength = _MAX_CHUNK_SIZE;
                }

                // Copy the 'chunk' into a string variable for easy manipulation.
                chunk = message.Substring(curChunk * _MAX_CHUNK_SIZE, curLength);

                // Build the correct preamble for the message chunk about to be sent.
                if (curChunk + 1 < totalChunks)
                {
                    // Preamble for a chunk that is not the last: with 3 chunks, the first two get
                    // counters 0103 and 0203.
                    cmd = "ZZE2C   XXQUE0000" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                }
                else
                {
                    // Only the last chunk's preamble depends on the request kind; Hello always
                    // sends its fixed preamble without counters, even when the message needed
                    // several chunks.
                    switch (request)
                    {
                        case AvailableCommands.Queue:
                            cmd = "ZZE2C   XXQUE0101" + (curChunk + 1).ToString("000") + totalChunks.ToString("000");
                            break;
                        case AvailableCommands.Echo:
                            cmd = "ZZE2C   XXECO0101" + (curChunk + 1).ToString("000") + totalChunks.ToString("000");
                            break;
                        case AvailableCommands.Hello:
                            // No chunking supported!
                            cmd = "ZZE2C   XXHEL0101";
                            break;
                        default:
                            cmd = "ZZE2C   XXECO0000" + (curChunk + 1).ToString("000") + totalChunks.ToString("000");
                            break;
                    }
                }

                // Concatenate the preamble and the actual message together
                cmd += chunk;

				// Send the fully assembled chunk.
				if (!eagleTCP.Transmit(cmd, out response, out systemResponseCode, out errorFlag, binary))
				{
                    // When a send fails and the out values are Y and SA, the response text is
                    // written as the current error before giving up.
                    if (errorFlag == "Y" && systemResponseCode == "SA")
                        DalteVik.Helper.CurrentActionHelper.WriteCurrentError(response);
					return false;
				}
            }

            // If I've lost connection, make sure to get back out: the counters need six characters.
            if (response.Length < 6)
            {
                return false;
            }
            
            // Determine the upper chunk limit for this transmission.
            int.TryParse(response.Substring(0, 3), out curChunk);
            int.TryParse(response.Substring(3, 3), out totalChunks);

            // Save a copy of this preamble so it can be returned to the caller if requested.
            rawPreamble = response.Substring(0, 4);

            // Strip off the ZZ Response Portion.  The rest is the message.
            response = response.Substring(4);

            // Assemble the remainder of the response.
            // Need to cycle through at least once to pickup the rest of the message.
            for (curChunk = curChunk + 1; curChunk <= totalChunks; curChunk++)
            {
                // Assemble the initial preamble to request the next piece of the message.
                cmd = ("ZZE2C   XXQUE0000" + curChunk.ToString("000") + totalChunks.ToString("000"));

                // Send the command to sql.
                if (!eagleTCP.Transmit(cmd, out chunk, out systemResponseCode, out errorFlag, binary))
                {
                    // As on the send side, Y with SA writes the current error; the text written
                    // here is the response assembled so far.
                    if (errorFlag == "Y" && systemResponseCode == "SA")
                        DalteVik.Helper.CurrentActionHelper.WriteCurrentError(response);
                    return false;
                }

                // The listed codes skip this part: nothing is appended and the loop moves on to
                // the next part number, so the method still returns true.
                switch (systemResponseCode)
                {
                    case "BD":
                        // BD == 'Bad Data'.
                        // Usually because the input preamble was formatted incorrectly
                        //  somehow and the ZZSERVERXX heading got chopped off the front
                        //  or something like that.
                        break;
                    case "ZQ":
                        // ZQ == 'Bad Queue Id'.  Also treated as a break transaction command.
                        break;
                    case "ZR":
                        // ZR == 'Unrecognized User'.  Also treated as a break transaction command.
                        break;
                    case "ZS":
                        // ZS == 'Unrecognized Session'.  Also treated as a break transaction command.
                        break;
                    case "ZU":
                        // ZU == 'Unknown Request'.  Also treated as a break transaction command.
                        break;
                    default:
                        // Got a valid transmission.  Treat it accordingly.

                        // Strip off the ZZ Response Header (only if it's present).
                        if (chunk.Length > 4)
                            chunk = chunk.Substring(4);

                        // A part of four characters or fewer is appended whole, because the header
                        // is stripped only when text follows it.
                        response += chunk;
                        break;
                }
            }

            // Done.  Return.
            return true;
        }
        #endregion

        #region Response Preview
        /// <summary>
        /// Builds the text each chunk would put on the wire, using the connection passed in rather
        /// than the service's own, and sends nothing. Over ten chunks it returns an error string
        /// instead of a preview, so in that case the result is not wire text.
        /// </summary>
        public string PreviewQueryText(EagleTcp et, string message, bool binary, AvailableCommands request)
        {
            string chunk = "", cmd;
            string transmitPreview = "";

            int msgLength = message.Length;
            int curChunk = 0;
            int totalChunks = ((msgLength + (_MAX_CHUNK_SIZE - 1)) / _MAX_CHUNK_SIZE);

            if (totalChunks > 10)
            {
                // Too much data.
                return "Error: Message is too long";
            }

            // Split the message into chunks (max size == MAX_CHUNK_SIZE).
            for (curChunk = 0; curChunk < totalChunks; curChunk++)
            {
                // Calculate size of this chunk
                int curLength = msgLength - curChunk * _MAX_CHUNK_SIZE;
                if (curLength > _MAX_CHUNK_SIZE)
                {
                    curLength = _MAX_CHUNK_SIZE;
                }

                // Copy the 'chunk' into a string variable for easy manipulation.
                chunk = message.Substring(curChunk * _MAX_CHUNK_SIZE, curLength);

                // Build the correct preamble for the message chunk about to be sent.
                if (curChunk + 1 < totalChunks)
                {
                    // Chunks that are not the last use a CBQ preamble with two-digit counters.
                    cmd = "ZZE2C   XXCBQ0000" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                }
                else
                {
                    // Hello keeps its counters in the preview, and any request kind other than
                    // Echo and Hello gets the same ECO preamble as Echo.
                    switch (request)
                    {
                        case AvailableCommands.Echo:
                            cmd = "ZZE2C   XXECO0000" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                            break;
                        case AvailableCommands.Hello:
                            // No chunking supported!
                            cmd = "ZZE2C   XXHEL0000" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                            break;
                        default:
                            cmd = "ZZE2C   XXECO0000" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                            break;
                    }
                }
                
                // Concatenate the preamble and the actual message together
                cmd += chunk;

                // Send the fully assembled chunk.
                string transmit = et.PreviewTransmitText(cmd, binary);
                // A single-chunk preview is returned bare with one line break; with several chunks
                // each one is labelled, for example Chunk 2 of 3, and followed by a blank line.
                if (totalChunks > 1)
                    transmitPreview += string.Format("Chunk {0} of {1}:\r\n{2}\r\n\r\n", curChunk + 1, totalChunks, transmit);
                else
                    transmitPreview += transmit + "\r\n";

            }

            // Return the data for preview in the calling application.
            return transmitPreview;
        }

        #endregion

    }


    /// <summary>
    /// Provides the interface to the Catapult side of things
    /// </summary>
    internal class ZZServiceCSOA : IZZService, IDisposable
    {
        #region Globals
        /// <summary>
        /// The connection used for every send; Dispose clears it, and Transmit needs it set.
        /// </summary>
        private EagleTcp eagleTcp = null;
        private int _MAX_CHUNK_SIZE = 4000;
        DalteVik.Helper.EagleConfiguration ec = new DalteVik.Helper.EagleConfiguration();
        private bool disposed = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Leaves the connection null, so Transmit needs an instance made with the other
        /// constructor.
        /// </summary>
        public ZZServiceCSOA() { }
        public ZZServiceCSOA(EagleTcp etcp)
        {
            eagleTcp = etcp;
        }

        /// <summary>
        /// Calls the worker with disposing true and suppresses finalization, following the standard
        /// dispose pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposal only drops the connection reference and sets the flag; once the flag is set,
        /// repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    eagleTcp = null;
                }

                disposed = true;
            }
        }

        #endregion

        #region Implementation of IZZService

        /// <summary>
        /// Uses the same chunk-and-reassemble flow as the queue-style service, but with ZZSERVER
        /// preambles, two-digit counters and a four-character reply header split into 2 + 2. Unlike
        /// that service, it writes no current error when a send fails.
        /// </summary>
        public bool Transmit(string message, out string response, bool binary, AvailableCommands request, out string rawPreamble)
        {
            string systemResponseCode = "";
            string errorFlag = "";
            response = "";
            rawPreamble = "";

            string chunk = String.Empty;
            string cmd = String.Empty;
            int msgLength = message.Length, curChunk = 0, totalChunks = ((msgLength + (_MAX_CHUNK_SIZE - 1)) / _MAX_CHUNK_SIZE);
            if (totalChunks > 10)
            {
                // Too much data
                return false;
            }

            // Split the message into chunks (max size == MAX_CHUNK_SIZE).
            for (curChunk = 0; curChunk < totalChunks; curChunk++)
            {
                // Calculate size of this chunk
                int curLength = msgLength - curChunk * _MAX_CHUNK_SIZE;
                if (curLength > _MAX_CHUNK_SIZE)
                {
                    curLength = _MAX_CHUNK_SIZE;
                }

                // Copy the 'chunk' into a string variable for easy manipulation.
                chunk = message.Substring(curChunk * _MAX_CHUNK_SIZE, curLength);

                // Build the correct preamble for the message chunk about to be sent.
                if (curChunk + 1 < totalChunks)
                {
                    // Chunks that are not the last use the CBQ preamble; with 2 chunks, the first
                    // is sent with counters 0102.
                    cmd = "ZZSERVERXXCBQ0000" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                }
                else
                {
                    // Every final-chunk preamble has XX before the command code, as all others do.
                    // A request kind with no CSOA preamble is not sent.
                    switch (request)
                    {
                        case AvailableCommands.EXE:
                            cmd = "ZZSERVERXXEXE0101" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                            break;
                        case AvailableCommands.CBQ:
                            cmd = "ZZSERVERXXCBQ0101" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                            break;
                        case AvailableCommands.CBR:
                            cmd = "ZZSERVERXXCBR0101" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                            break;
                        case AvailableCommands.HEL:
                            cmd = "ZZSERVERXXHEL0101" + (curChunk + 1).ToString("00") + totalChunks.ToString("00");
                            break;
                        default:
                            return false;
                    }
                }

                // Concatenate the preamble and the actual message together
                cmd += chunk;

                // Send the fully assembled chunk.
                if (!eagleTcp.Transmit(cmd, out response, out systemResponseCode, out errorFlag, binary))
                {
                    return false;
                }

                // Error codes and success both end in a break here, so a coded reply to an
                // outgoing chunk does not stop the sending; codes only affect the follow-up loop.
                switch (systemResponseCode)
                {
                    case "BD":
                    // BD == 'Bad Data'.
                    // Usually because the input preamble was formatted incorrectly
                    //  somehow and the ZZSERVERXX heading got chopped off the front
                    //  or something like that.
                    case "ZQ":
                    // ZQ == 'Bad Queue Id'.  Also treated as a break transaction command.
                    case "ZR":
                    // ZR == 'Unrecognized User'.  Also treated as a break transaction command.
                    case "ZS":
                    // ZS == 'Unrecognized Session'.  Also treated as a break transaction command.
                    case "ZU":
                        // ZU == 'Unknown Request'.  Also treated as a break transaction command.
                        break;
                    default:
                        // Got a valid transmission.  Treat it accordingly.
                        break;
                }
            }

            // If I've lost connection, make sure to get back out.
            if (response.Length < 4)
            {
                return false;
            }

            // Determine the upper chunk limit for this transmission.
            int.TryParse(response.Substring(0, 2), out curChunk);
            int.TryParse(response.Substring(2, 2), out totalChunks);

            // Save a copy of this preamble so it can be returned to the caller if requested.
            rawPreamble = response.Substring(0, 4);

            // Strip off the ZZ Response Portion.  The rest is the message.
            response = response.Substring(4);

            // Assemble the remainder of the response.
            // Need to cycle through at least once to pickup the rest of the message.
            for (curChunk = curChunk + 1; curChunk <= totalChunks; curChunk++)
            {
                // Assemble the initial preamble to request the next piece of the message.
                cmd = ("ZZSERVERXXCBR0000" + curChunk.ToString("00") + totalChunks.ToString("00"));


                // Send the command to sql.
                if (!eagleTcp.Transmit(cmd, out chunk, out systemResponseCode, out errorFlag, binary))
                {
                    return false;
                }

                // A reply with one of these codes skips that part and the loop goes on to the next
                // one.
                switch (systemResponseCode)
                {
                    case "BD":
                    // BD == 'Bad Data'.
                    // Usually because the input preamble was formatted incorrectly
                    //  somehow and the ZZSERVERXX heading got chopped off the front
                    //  or something like that.
                    case "ZQ":
                    // ZQ == 'Bad Queue Id'.  Also treated as a break transaction command.
                    case "ZR":
                    // ZR == 'Unrecognized User'.  Also treated as a break transaction command.
                    case "ZS":
                    // ZS == 'Unrecognized Session'.  Also treated as a break transaction command.
                    case "ZU":
                        // ZU == 'Unknown Request'.  Also treated as a break transaction command.
                        break;
                    default:
                        // Got a valid transmission.  Treat it accordingly.

                        // Strip off the ZZ Response Header (only if it's present).
                        if (chunk.Length > 4)
                            chunk = chunk.Substring(4);

                        // The header is removed only when text follows it, so a part of four
                        // characters or fewer is appended as it came.
                        response += chunk;

                        break;

                }
            }

            // Done.  Return.
            return true;
        }

        #endregion
    }
}
