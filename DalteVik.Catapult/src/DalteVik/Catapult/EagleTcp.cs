/*
 * Runs a request/response client for an Eagle server over a single TCP connection. Connect opens
 * the socket, and on a new connection _SetProtocol may first announce a dynamic terminal and then
 * negotiate framing. Protocol 0 ends each message with a line feed. Protocol 1 puts a six-byte
 * header of length, compression and encryption digits in front of the body, and may
 * Blowfish-encrypt the body. Transmit runs each request through PackageAsBytes, then
 * ExecuteTransmitAsBytes, which writes and blocks on an asynchronous read loop signalled by an
 * AutoResetEvent, then UnpackFromBytes and _DetectError. The instance fields hold the connection,
 * the protocol and the per-read state shared by every step, so each exchange overwrites the
 * previous one's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace DalteVik.Catapult
{
    public class EagleTcp : IDisposable
    {
        /// <summary>
        /// The Blowfish instance is created lazily, on the first encrypt or decrypt, and this flag
        /// records that it exists.
        /// </summary>
        private bool _blowfishInitialized = false;
        /// <summary>
        /// Every payload, header digit and reply is converted between text and bytes with this one
        /// encoding.
        /// </summary>
        private Encoding _ansiEncoding = Encoding.Default;
        private const string _BLOWFISHKEY = "BLOWFISH_KEY_PLACEHOLDER";

        private const int _compressedRequest = 65;

        // Define a custom event type
        public event RawSendDelegate RawSend;
        public event RawSendStatsDelegate RawSendStats;

        public event RawReceiveDelegate RawReceive;
        public event RawReceiveStatsDelegate RawReceiveStats;


        private Blowfish _blowfish;
        private AutoResetEvent _autoEvent;

        /// <summary>
        /// Buffer that each BeginRead fills. ReadCallbackAsBytes copies the bytes read out of it
        /// into _messageAsBytes before the next read replaces the buffer.
        /// </summary>
        private byte[] _read;
        private string _message;

        private TcpClient _tc;
        private NetworkStream _s;
        /// <summary>
        /// Set true before a receive starts and cleared by every completed read callback. If it is
        /// still true after the first wait, no read finished in time. _DetectError then turns an
        /// otherwise unflagged reply into a timeout error.
        /// </summary>
        private bool _timeout;
        /// <summary>
        /// Set by the read callback on a zero-byte read or an exception. ExecuteTransmitAsBytes
        /// then returns null instead of the buffered bytes.
        /// </summary>
        private bool _socketException;

        private EncryptionOptions _encryptionOptions;
        private CompressionOptions _compressionOptions;

        /// <summary>
        /// 0 means line-feed framing and 1 means header framing. PackageAsBytes,
        /// ReceiveResponseAsBytes and UnpackFromBytes all read it. It must therefore be set before
        /// a request is packaged and stay unchanged until that request's reply has been unpacked.
        /// </summary>
        private int _protocol;

        private EagleServerConnectionSettings _eagleServerConnectionSettings;

        public EagleServerConnectionSettings EagleServerConnectionSettings
        {
            get
            {
                return _eagleServerConnectionSettings;
            }
            set
            {
                // Setting the settings derives the compression option, the encryption option and
                // the protocol from Compress and Encrypt. A null value is stored but keeps the
                // earlier derived values. Connect recomputes the options anyway and resets the
                // protocol to 0 on a new connection.
                _eagleServerConnectionSettings = value;
                if (_eagleServerConnectionSettings != null)
                {

                    if (_eagleServerConnectionSettings.Compress == true)
                    {
                        _compressionOptions = CompressionOptions.Both;
                    }
                    else
                    {
                        _compressionOptions = CompressionOptions.None;
                    }

                    if (_eagleServerConnectionSettings.Encrypt == true)
                    {
                        _encryptionOptions = EncryptionOptions.Both;
                    }
                    else
                    {
                        _encryptionOptions = EncryptionOptions.None;
                    }

                    if ((_compressionOptions != CompressionOptions.None) ||
                        (_encryptionOptions != EncryptionOptions.None))
                    {
                        _protocol = 1;
                    }
                    else
                    {
                        _protocol = 0;
                    }
                }
            }
        }




        public bool Connect(bool testConnection, out string status, out string returnCode, out string errorFlag)
        {
            // Uses the stored settings, so they must be assigned before this overload is called.
            return Connect(_eagleServerConnectionSettings, testConnection, out status, out returnCode, out errorFlag);
        }

        public bool Connect(EagleServerConnectionSettings escs, bool testConnection, out string status, out string returnCode, out string errorFlag)
        {
            // escs is read here, outside any try block, so a null argument throws instead of
            // returning false.
            return Connect(escs.Host, escs.Port, escs.Compress, escs.Encrypt, escs.DynamicTerminal, testConnection, out status, out returnCode, out errorFlag);
        }

        public bool Connect(string hostIp, int port, bool compress, bool encrypt, bool testConnection, out string status, out string returnCode, out string errorFlag)
        {
            // Passes no dynamic terminal, so _SetProtocol skips the terminal handshake and only
            // negotiates framing.
            return Connect(hostIp, port, compress, encrypt, null, testConnection, out status, out returnCode, out errorFlag);
        }

        private IDynamicTerminal _dynamicTerminal = null;

        /// <summary>
        /// Returns true once the stream is open, readable and writable. On failure, status holds
        /// the reason and the connection is torn down, so the next call starts with a new
        /// TcpClient. If the client is already connected, negotiation is skipped and the protocol
        /// agreed earlier is kept.
        /// </summary>
        public bool Connect(string hostIp, int port, bool compress, bool encrypt, IDynamicTerminal dynamicTerminal, bool testConnection, out string status, out string returnCode, out string errorFlag)
        {
            returnCode = "";
            errorFlag = "";

            bool newConnection = false;
            if (compress == true)
            {
                _compressionOptions = CompressionOptions.Both;
            }
            else
            {
                _compressionOptions = CompressionOptions.None;
            }

            if (encrypt == true)
            {
                _encryptionOptions = EncryptionOptions.Both;
            }
            else
            {
                _encryptionOptions = EncryptionOptions.None;
            }


            try
            {
                status = "";
                if (_tc == null)
                    _tc = new TcpClient();
                // Stored so that _DetectError can name the terminal in BADTERM, USEDTERM and DHCP
                // error messages.
                _dynamicTerminal = dynamicTerminal;
                // The receive buffer size also sets the size of each read in
                // ReceiveResponseAsBytes. The send timeout is 10 seconds. A receive timeout of 0
                // sets no socket-level limit, so waiting is governed only by the 60-second or
                // unbounded wait in ReceiveResponseAsBytes.
                _tc.SendBufferSize = 4096;
                _tc.ReceiveBufferSize = 4096;
                _tc.SendTimeout = 10000;
                _tc.ReceiveTimeout = 0;

                Console.WriteLine("********* Connecting to Eagle **************");
                if (_tc.Connected == false)
                {
                    _tc.Connect(hostIp, port);
                    newConnection = true;
                    // A new connection starts at protocol 0 until _SetProtocol agrees on one; an
                    // existing one keeps what it agreed.
                    _protocol = 0;
                }

                if (Connected() == true)
                {
                    _s = _tc.GetStream();
                    if (_s.CanWrite == true && _s.CanRead == true)
                    {
                        if (newConnection)
                        {
                            // A failed negotiation disconnects, so a half-negotiated connection is
                            // never returned to the caller.
                            if (_SetProtocol(dynamicTerminal, testConnection, out status, out returnCode, out errorFlag))
                            {
                                return true;
                            }
                            else
                            {
                                Disconnect();
                                return false;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        status = "Socket can not be read or written";
                        Disconnect();
                        return false;
                    }
                }
                else
                {
                    status = "Failed to connect over TCP";
                    Disconnect();
                    return false;
                }
            }
            catch (Exception ex)
            {
                status = ex.Message;
                Disconnect();
                return false;
            }
        }

        public bool Connected()
        {
            // False when the client was never created or has been disconnected. Otherwise it
            // reports the socket's own state.
            if ((_tc == null) || (_tc.Client == null))
            {
                return false;
            }
            else
            {
                return _tc.Client.Connected;
            }
        }


        public void Disconnect()
        {
            // The stream is closed before the client and both are nulled, so a later Connect
            // creates a fresh TcpClient. Once both are null, another call does nothing.
            if (_s != null)
            {
                _s.Close();
                _s.Dispose();
                _s = null;
            }

            if (_tc != null)
            {
                _tc.Close();
                _tc = null;
            }
        }

        /// <summary>
        /// Sends one request and returns true with the reply text in receive. On false, receive
        /// holds a formatted error, or is empty when nothing usable came back, in which case the
        /// connection is also closed. returnCode and errorFlag come from _DetectError.
        /// </summary>
        public bool Transmit(string send, out string receive, out string returnCode, out string errorFlag, bool binary)
        {
            receive = "";
            returnCode = "";
            errorFlag = "";
            try
            {
                if (_s != null && _s.CanWrite == true && _s.CanRead == true)
                {


                    // The request is encoded, framed for the current protocol, written, read back
                    // and then split into error flag, return code and text.
                    receive = UnpackFromBytes(ExecuteTransmitAsBytes(PackageAsBytes(_ansiEncoding.GetBytes(send), binary), false), binary, out returnCode, out errorFlag);

                    if ((receive.Length > 0 || returnCode.Length > 0) && errorFlag != "Y")
                    {
                        // When the reply text, after its three-character prefix is removed, is
                        // "TERMOK", the same request is sent once more and only the second reply
                        // is used.
                        if (receive == "TERMOK")
                        {
                            receive = UnpackFromBytes(ExecuteTransmitAsBytes(PackageAsBytes(_ansiEncoding.GetBytes(send), binary), false), binary, out returnCode, out errorFlag);
                            if (receive.Length > 0 || returnCode.Length > 0)
                            {
                                if (errorFlag != "Y")
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return true;
                        }
                        // Reached when the retried reply is empty or flagged as an error.
                        receive = _FormatConnectionError(receive);
                        return false;
                    }
                    else
                    {

                        // An empty reply closes the connection without a message. A null package
                        // from a closed or failed socket produces exactly this empty reply.
                        if (receive.Length == 0)
                        {

                            Disconnect();
                            return false;
                        }
                        else
                        {
                            receive = _FormatConnectionError(receive);
                            return false;
                        }

                    }
                }
                else
                {
                    // Raise the event by using the () operator.
                    if (RawReceive != null)
                        RawReceive("");

                    string err = "Error: Transmit attempted while not connected.";

                    if (RawReceiveStats != null)
                        RawReceiveStats(err);

                    receive = err;
                    Disconnect();
                    return false;

                }
            }
            catch (Exception ex)
            {
                // Raise the event by using the () operator.
                if (RawReceive != null)
                    RawReceive("");

                string err = "Exception: " + ex.Message;

                if (RawReceiveStats != null)
                    RawReceiveStats(err);

                receive = ex.Message;
                Disconnect();
                return false;
            }
        }

        public string PreviewTransmitText(string send, bool binary)
        {
            // Shows the framed request as text without sending it. It uses the current protocol
            // and encryption option, so under protocol 1 the header digits appear and an encrypted
            // body appears as its ciphertext bytes decoded as text.
            return _ansiEncoding.GetString(PackageAsBytes(_ansiEncoding.GetBytes(send), binary));
        }


        private void ReadCallbackAsBytes(IAsyncResult ar)
        {

            // Runs on the I/O completion thread. It appends the bytes read, marks the socket as
            // failed on a zero-byte read or an exception, and always signals the waiting thread so
            // it wakes for this read.
            SocketSignal signal = (SocketSignal)ar.AsyncState;


            try
            {
                _timeout = false;

                int read = signal.ns.EndRead(ar);

                // end of stream
                if (read > 0)
                {
                    // A reply can span several reads, so each callback appends to what earlier
                    // reads collected.
                    List<byte> combined = new List<byte>();
                    if (_messageAsBytes != null)
                        combined.AddRange(_messageAsBytes);

                    byte[] newRead = new byte[read];
                    Array.Copy(_read, newRead, read);
                    combined.AddRange(newRead);
                    _messageAsBytes = combined.ToArray();
                }
                else
                {
                    _socketException = true;
                    _timeout = false;
                    _message = null;
                }
            }
            catch (Exception ex)
            {
                _socketException = true;
                _timeout = false;
                _message = ex.Message;
            }

            // Signal the waiting thread
            if (signal.are != null)
                signal.are.Set();
        }


        private byte[] _messageAsBytes;
        /// <summary>
        /// Receive response using singaling and a 60 second timeout.
        /// </summary>
        /// <returns>The socket response, as bytes</returns>
        private byte[] ReceiveResponseAsBytes(bool allowTimeout)
        {
            // The buffer is cleared for each reply. The loop issues one BeginRead at a time and
            // waits for its callback. With allowTimeout each wait is capped at 60 seconds;
            // otherwise it waits without limit.
            _messageAsBytes = null;

            _timeout = true;
            _socketException = false;

            // signaling
            _autoEvent = new AutoResetEvent(false);

            bool done = false;
            int length = -1;
            int compressed = 0;

            do
            {

                // set up the structure
                SocketSignal ss = new SocketSignal();
                ss.are = _autoEvent;
                ss.ns = _s;

                _read = new byte[_tc.ReceiveBufferSize];

                // the readcallback function will be called when a packet is received
                _s.BeginRead(_read, 0, _read.Length, new AsyncCallback(ReadCallbackAsBytes), ss);

                // Wait until ReadCallback signals.
                if (allowTimeout == true)
                {
                    _autoEvent.WaitOne(60000, false);
                }
                else
                {
                    _autoEvent.WaitOne(-1, false);
                }

                // Either flag ends the loop, and whatever was buffered is returned, which may be
                // null.
                if (_timeout == true || _socketException == true)
                {
                    done = true;
                }
                else
                {

                    // if old protocol, just check for the 10
                    if (_protocol == 0)
                    {
                        // Protocol 0 is complete when the last non-zero byte is a line feed.
                        // Trailing NUL bytes are skipped, and a line feed earlier in the data does
                        // not end the read.
                        if (_messageAsBytes.Length > 0)
                        {

                            for (int i = _messageAsBytes.Length - 1; i >= 0; i--)
                            {
                                if (_messageAsBytes[i] == 10)
                                {
                                    done = true;
                                    break;
                                }
                                else if (_messageAsBytes[i] != 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The header is parsed once at least six bytes have arrived. Bytes 0–3
                        // give the length, and byte 5, the encryption digit written by
                        // PackageAsBytes, decides the rounding.
                        if (length < 0 && _messageAsBytes.Length >= 6)
                        {

                            List<byte> readList = new List<byte>();
                            readList.AddRange(_messageAsBytes);
                            string lengthString = _ansiEncoding.GetString(readList.GetRange(0, 4).ToArray());
                            string compressString = _ansiEncoding.GetString(readList.GetRange(5, 1).ToArray());
                            int.TryParse(lengthString, out length);
                            int.TryParse(compressString, out compressed);

                            if (compressed != 0)
                            {
                                // Rounds up to whole 8-byte blocks, the same rule
                                // OpenPackageAsBytes checks. With header "001301", length 13
                                // becomes 16, so the loop ends once 22 bytes are buffered.
                                length = 8 * ((length + 7) / 8);
                            }
                        }

                        // Ends once the body reaches the expected length, and any extra bytes stay
                        // in the buffer. If the length digits do not parse, length is 0 and the
                        // first six bytes finish the read.
                        if ((_messageAsBytes.Length - 6) >= length)
                        {
                            done = true;
                        }
                    }
                }
            }
            while (done == false);

            return _messageAsBytes;

        }


        private byte[] ExecuteTransmitAsBytes(byte[] text, bool allowTimeout)
        {

            // The whole request is written before waiting. A null return after a socket failure
            // makes UnpackFromBytes report an error reply.
            _s.Write(text, 0, text.Length);

            // handle the acknowledgment
            byte[] receive = ReceiveResponseAsBytes(allowTimeout);

            // received a socket exception, we are
            // disconnected
            if (_socketException == true)
            {
                return null;
            }

            return receive;
        }

        private bool _SetProtocol(IDynamicTerminal dynamicTerminal, bool testConnection, out string status, out string returnCode, out string errorFlag)
        {

            // The order matters. The terminal handshake goes first, always in protocol 0 framing
            // with a 60-second limit. Then comes the framing echo, whose wait is limited only when
            // testConnection is true.
            returnCode = "";
            errorFlag = "";

            string receive;

            // Handle DHCP terminal
            if (dynamicTerminal != null && dynamicTerminal.TerminalNumber > 0)
            {
                // Anything but "TERMOK" after the prefix is removed fails, including an empty
                // reply from a timeout or a closed socket.
                receive = UnpackFromBytes(ExecuteTransmitAsBytes(PackageAsBytes(_ansiEncoding.GetBytes(dynamicTerminal.TcpHandshakeString()), false), true), false, out returnCode, out errorFlag);

                // check for a socket exception or timeout
                if (receive != "TERMOK")
                {
                    status = _FormatConnectionError(receive);
                    return false;
                }
            }


            if ((_compressionOptions != CompressionOptions.None) ||
                (_encryptionOptions != EncryptionOptions.None))
            {
                // Kept at 0 so the echo request and its reply use line-feed framing.
                _protocol = 0;
                receive = UnpackFromBytes(ExecuteTransmitAsBytes(PackageAsBytes(_ansiEncoding.GetBytes("ECHO    PROTOCOL 1"), false), testConnection), false, out returnCode, out errorFlag);
                // Flag, code and text are concatenated for the check. A raw reply "OKAY" splits
                // into flag "O", code "KA" and text "Y", which join back to "OKAY".
                if (("OKAY" != (errorFlag + returnCode + receive).Trim()))
                {
                    // A "TERMOK" reply is answered by sending the echo once more, and only that
                    // second reply decides success.
                    if (receive == "TERMOK")
                    {
                        receive = UnpackFromBytes(ExecuteTransmitAsBytes(PackageAsBytes(_ansiEncoding.GetBytes("ECHO    PROTOCOL 1"), false), testConnection), false, out returnCode, out errorFlag);
                        if (("OKAY" != (errorFlag + returnCode + receive).Trim()))
                        {
                            status = _FormatConnectionError(receive);
                            return false;
                        }
                    }
                    else
                    {
                        // check for a socket exception or timeout
                        status = _FormatConnectionError(receive);
                        return false;
                    }
                }

                // The protocol switches only after the server agrees, so every later request
                // carries the six-byte header.
                _protocol = 1;

            }
            else
            {

                // Set protcol back to zero if able
                if (testConnection == true)
                {
                    receive = UnpackFromBytes(ExecuteTransmitAsBytes(PackageAsBytes(_ansiEncoding.GetBytes("ECHO    PROTOCOL 0"), false), testConnection), false, out returnCode, out errorFlag);
                    if (("OKAY" != (errorFlag + returnCode + receive).Trim()))
                    {
                        if (receive == "TERMOK")
                        {
                            receive = UnpackFromBytes(ExecuteTransmitAsBytes(PackageAsBytes(_ansiEncoding.GetBytes("ECHO    PROTOCOL 0"), false), testConnection), false, out returnCode, out errorFlag);
                            if (("OKAY" != (errorFlag + returnCode + receive).Trim()))
                            {
                                status = _FormatConnectionError(receive);
                                return false;
                            }
                        }
                        else
                        {
                            // check for a socket exception or timeout
                            status = _FormatConnectionError(receive);
                            return false;
                        }
                    }
                }
                _protocol = 0;
            }
            status = string.Empty;
            return true;
        }


        private string _FormatConnectionError(string ErrorCode)
        {
            // A null or empty reply is reported as no response. Anything else is embedded in the
            // message.
            if (string.IsNullOrEmpty(ErrorCode))
            {
                return "Connection Error - No response.";
            }
            else
            {
                return string.Format("Connection Error - {0}", ErrorCode);
            }
        }

        private void _InitializeBlowfish()
        {
            // The key is the constant's bytes in the ANSI encoding, and the flag stops the cipher
            // from being rebuilt on later calls.
            _blowfish = new Blowfish(_ansiEncoding.GetBytes(_BLOWFISHKEY));
            _blowfishInitialized = true;
        }

        private byte[] OpenPackageAsBytes(byte[] package, out int compress, out int encrypt)
        {
            compress = 0;
            encrypt = 0;

            // Returns the body only when the header is present and the body length matches it.
            // Otherwise it returns null with both flags zeroed, so the caller does not try to
            // decrypt.
            if (package == null || package.Length < 6)
            {
                return null;
            }
            else
            {

                List<byte> work = new List<byte>();
                work.AddRange(package);
                // The header layout is four length digits at 0–3, the compression digit at 4 and
                // the encryption digit at 5, with the body from byte 6 on.
                byte[] sLength = work.GetRange(0, 4).ToArray();
                byte[] sCompress = work.GetRange(4, 1).ToArray();
                byte[] sEncrypt = work.GetRange(5, 1).ToArray();
                byte[] body = work.GetRange(6, work.Count - 6).ToArray();

                string sSize = _ansiEncoding.GetString(sLength);
                string sComp = _ansiEncoding.GetString(sCompress);
                string sEnc = _ansiEncoding.GetString(sEncrypt);

                int size = 0;

                int.TryParse(sSize, out size);
                int.TryParse(sComp, out compress);
                int.TryParse(sEnc, out encrypt);

                int divSize;
                if (encrypt != 0)
                {
                    // An encrypted body is padded to whole 8-byte blocks, so size 13 expects 16
                    // body bytes. Unencrypted, it expects exactly 13.
                    divSize = 8 * ((size + 7) / 8);
                }
                else
                {
                    divSize = size;
                }

                if (!(body.Length == divSize))
                {
                    compress = 0;
                    encrypt = 0;
                    return null;

                }
                else
                {
                    return body;
                }


            }
        }


        private string UnpackFromBytes(byte[] package, bool binary, out string returnCode, out string errorFlag)
        {
            returnCode = "";
            errorFlag = "";
            byte[] body;
            // Protocol 0 replies are only trimmed. Protocol 1 replies are checked against their
            // header and decrypted when flagged.
            if (_protocol == 0)
            {
                // if protocol 0, just remove 10's and blanks on the end in reverse order
                if (package != null)
                {
                    for (int i = package.Length - 1; i >= 0; i--)
                    {
                        // Trailing line feeds are zeroed in place, changing the caller's array,
                        // and the NULs are trimmed from the text below. A reply "N00abc\n" ends as
                        // "N00abc".
                        if (package[i] == 10)
                        {
                            package[i] = 0;
                        }
                        else if (package[i] != 0)
                        {
                            break;
                        }
                    }
                }
                body = package;
            }
            else
            {
                int compress;
                int encrypt;
                body = OpenPackageAsBytes(package, out compress, out encrypt);


                // Decryption follows the reply's own encryption digit, not the option used for
                // sending.
                if (encrypt != 0)
                {
                    body = this.DecryptAsBytes(body);
                }
            }

            string receive;
            if (body == null)
                receive = null;
            else
                receive = _ansiEncoding.GetString(body).TrimEnd(new char[] { '\0' });

            // A null body reaches _DetectError as null text and becomes an error reply with code
            // "0B".
            _DetectError(ref receive, out returnCode, out errorFlag);

            return receive;

        }

        private byte[] PackageAsBytes(byte[] payload, bool binary)
        {

            // Builds one request frame from the payload according to the current protocol and
            // encryption option.
            List<byte> package = new List<byte>();
            package.AddRange(payload);

            if (binary == true)
            {
                // no encoding processing
            }
            else
            {
                // Encode binary 0x00's as 0x20's

                byte[] d = package.ToArray();

                for (int i = 0; i < d.Length; i++)
                {
                    // In text mode, NUL bytes are sent as spaces, so the payload holds no zero
                    // bytes.
                    if (d[i] == 0)
                        d[i] = 0x20;

                }
                package.Clear();
                package.AddRange(d);
            }

            if (_protocol == 0)
            {
                package.Add(10);
            }
            else
            {
                // The compression digit is always written as "0". No compression is applied here.
                string compress = 0.ToString();
                string encrypt;
                // The size is taken before encryption, and the reader rounds it up to whole blocks
                // when the encryption digit is non-zero.
                int size = package.Count;

                switch (_encryptionOptions)
                {
                    case EncryptionOptions.Send:
                    case EncryptionOptions.Both:
                        {

                            List<byte> p = new List<byte>();
                            p.AddRange(package.ToArray());
                            package.Clear();
                            package.AddRange(EncryptAsBytes(p.ToArray()));
                            // The digit is the numeric value of the encryption option itself.
                            encrypt = ((int)_encryptionOptions).ToString("0");
                            break;
                        }
                    // The Receive option writes its digit but sends the body unencrypted.
                    case EncryptionOptions.Receive:
                        {
                            encrypt = ((int)_encryptionOptions).ToString("0");
                            break;
                        }
                    default:
                        {
                            encrypt = 0.ToString("0");
                            break;
                        }

                }
                // A 13-byte unencrypted payload gets the preamble "001300".
                byte[] preamble = _ansiEncoding.GetBytes(size.ToString("0000") + compress + encrypt);

                // Inserting from the last byte to the first at index 0 keeps the preamble's order.
                for (int i = preamble.Length - 1; i >= 0; i--)
                {
                    package.Insert(0, preamble[i]);
                }

            }
            return package.ToArray();
        }



        private byte[] EncryptAsBytes(byte[] value)
        {
            if (_blowfishInitialized == false)
            {
                this._InitializeBlowfish();
            }
            return _blowfish.EncryptAsBytes(value);
        }

        private byte[] DecryptAsBytes(byte[] value)
        {
            if (_blowfishInitialized == false)
            {
                this._InitializeBlowfish();
            }

            return _blowfish.DecryptAsBytes(value);
        }




        private bool _DetectError(ref string value, out string returnCode, out string errorFlag)
        {
            // Splits a reply into a one-character error flag, a two-character return code and the
            // remaining text. Returns true when the text has been turned into an error message.
            if (value == null)
            {
                value = "";
                returnCode = "0B";
                errorFlag = "Y";
                return false;
            }
            else
            {
                // Padding to three characters lets the substrings work on short replies: "Y"
                // becomes "Y  ", with flag "Y", code "  " and empty text.
                value = value.PadRight(3, ' ');

                errorFlag = value.Substring(0, 1);
                // For example, "N00HELLO" gives flag "N", code "00" and text "HELLO".
                returnCode = value.Substring(1, 2);
                value = value.Substring(3);

                if (errorFlag == "Y")
                {
                    // Names the terminal in messages: "(Unassigned)" when no terminal was
                    // announced, "ESOA" for that type, and the number otherwise.
                    string terminalNumberText;
                    if (_dynamicTerminal == null)
                    {
                        terminalNumberText = "(Unassigned)";
                    }
                    else if (_dynamicTerminal.TerminalType == DynamicTerminalType.ESOA)
                    {
                        terminalNumberText = "ESOA";
                    }
                    else
                    {
                        terminalNumberText = _dynamicTerminal.TerminalNumber.ToString();
                    }
                    // Code "SA" means the server disconnected the client. The leading word of the
                    // text picks a fuller message, and unknown words are kept after a prefix.
                    if (returnCode == "SA")
                    {
                        if (value.StartsWith("QUIET") == true)
                        {
                            value = "Server is Quiet: The Eagle Server is currently unavailable for use.  Please try again later.";
                        }
                        else if (value.StartsWith("NOTERM") == true)
                        {
                            value = "No Network Terminal Number: You have been disconnected by the Eagle server because no terminal number has been assigned to this station. You can assign a terminal number through the Network Terminal Assignments (NTA) program on your Eagle.";

                        }
                        else if (value.StartsWith("BADTERM") == true)
                        {
                            value = string.Format("Bad Network Terminal Number: You have been disconnected by the Eagle server because DHCP terminal {0} has not been assigned to a station. You can assign this terminal number through the Network Terminal Assignments (NTA) program on your Eagle.", terminalNumberText);
                        }
                        else if (value.StartsWith("USEDTERM") == true)
                        {
                            value = string.Format("Used Network Terminal Number: You have been disconnected by the Eagle server because DHCP terminal {0} is already in use by another station.", terminalNumberText);
                        }
                        else if (value.StartsWith("NOTRAIN") == true)
                        {
                            value = "Eagle for Windows Training Mode: The training data files are not installed.  Please run the OSPREY TRAINCF command to install the training files.";
                        }
                        else
                        {
                            value = "Eagle Server Disconnected: " + value;
                        }
                    }
                    else
                    {
                        if (returnCode == "0B")
                        {
                            // Code "0B" returns true without changing the text, so callers see the
                            // raw remainder.
                            return false;
                        }
                        else
                        {
                            string invalidService = "invalid service - " + terminalNumberText + " dhcp";
                            // Matches when the lower-cased text is a prefix of "invalid service -
                            // <terminal> dhcp". An empty text therefore also matches.
                            if (invalidService.StartsWith(value.ToLower()) == true)
                            {
                                value = "DHCP Not Accepted: You have been disconnected by the Eagle server because DHCP connections are not accepted. Please check your Port and DHCP settings on this station.";
                            }
                            else
                            {
                                value = "Service Error: " + value;
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    if (_timeout == true)
                    {
                        // A reply without the error flag is still treated as an error when no read
                        // completed before the wait ended.
                        errorFlag = "Y";
                        value = "Connection Timeout: " + value;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            // Releases the client and the stream only when disposing is true.
            if (disposing)
            {
                if (_tc != null)
                {
                    _tc.Close();
                    _tc = null;
                }
                if (_s != null)
                {
                    _s.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


    }

    /// <summary>
    /// Carries the stream and the wait handle to ReadCallbackAsBytes through the asynchronous
    /// call's state object.
    /// </summary>
    internal class SocketSignal
    {
        internal NetworkStream ns = null;
        internal AutoResetEvent are = null;
    }
}
