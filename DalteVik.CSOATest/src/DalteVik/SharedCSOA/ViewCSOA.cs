/*
 * Backs the CSOA test form: it sends XML requests either once through CSOAService or repeatedly
 * through MultiRequester, and it pads requests with dummy F elements until they reach a minimum
 * length. It also builds the window title from the configured client address and port, and passes
 * INI reads and writes to EagleConfiguration. The form sets the repeat count, block size and
 * insert position through properties before it calls Send or CreateLargeBlock. The form reference
 * must be assigned before a repeated send or a disconnect, because both call back into it.
 */
using System;
using System.Xml;
using DalteVik.Helper;
using DalteVik.CSOATest;

namespace DalteVik.SharedCSOA {
    public class ViewCSOA : IViewCSOA, System.IDisposable {
        /// <summary>
        /// Base title; the version is fetched once, when the view is constructed.
        /// </summary>
        private string _applicationName = "eConnect CSOA Test " + CSOAHelper.GetVersion();
        private string _Esc = "E&xit";
        /// <summary>
        /// Defaults to a single send; see TimesToRepeat for how zero is handled.
        /// </summary>
        private int _timesToRepeat = 1;
        private int _secondsbetweenrepeat = 1;     
        /// <summary>
        /// Zero by default, so CreateLargeBlock adds nothing until a size is set.
        /// </summary>
        private int _minimumBlockSize;
        private bool _toAddBlocksAtEnd;
        private FormCSOA _form;
        // Track whether Dispose has been called.
		private bool disposed = false; 

        private bool _taskcancelled;

        public bool TaskCancelled
        {
            get { return _taskcancelled; }
            set { _taskcancelled = value; }
        }

        public string ApplicationName {
            get {
                string applicationName;
                // Configuration is re-read on every get, so a changed ClientIP or port shows on
                // the next title refresh. Without a ClientIP the title ends with the port only;
                // otherwise it ends with "address / port".
                string strCSOAIP = new EagleConfiguration().Get3appsValue("CSOA", "ClientIP", string.Empty);
                if(string.IsNullOrEmpty(strCSOAIP))
                {
                    applicationName = _applicationName + " - " + new EagleConfiguration().GetCSOAHostPort().ToString();
                }
                else
                {
                    applicationName = _applicationName+ " - " + strCSOAIP + " / " +  new EagleConfiguration().GetCSOAHostPort().ToString();
                }
                return applicationName;
            }
        }

        public string ExitText {
            get {
                return _Esc;
            }
        }
        
        /// <summary>
        /// Counts above one toggle the form's send state and go through MultiRequester, which is
        /// given this view rather than updateCallBack. Otherwise a single CSOAService send reports
        /// back through updateCallBack.
        /// </summary>
        public void Send( string data, Action<string> updateCallBack ) {
            CSOAService client = new CSOAService();
            MultiRequester mreq = new MultiRequester();
            if (TimesToRepeat > 1) {

                form.ChangeSendState();
                mreq.SendMultipleRequest(data, TimesToRepeat, this);
            }
            else {
                client.send(data, updateCallBack);
            }
        }

        /// <summary>
        /// Grows the request by adding F elements until the serialized XML is at least
        /// MinimmBlockSize characters long. Input that is not well-formed XML is caught and
        /// returned unchanged. Input that is already long enough is returned as given, without
        /// being reserialized.
        /// </summary>
        public string CreateLargeBlock( string data ) {
            int nodenum = 1;
            string result = data;
            try {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml( data );

                while( data.Length < _minimumBlockSize ) {
                    // Create Node F -set its content and name  - clone it - insert it - regenerate the outer xml.
                    XmlElement node = xdoc.CreateElement( "F" );
                    // Numbers are padded to six digits: the first node gets I="D000001D" and the
                    // twelfth gets I="D000012D".
                    node.SetAttribute( "I", "D" + nodenum.ToString( "000000" ) + "D" );
                    node.InnerText = "DummyFieldDummyFieldDummyFieldDummyFieldDummyFieldDummyFieldDummyFieldDummyField";

                    if( ToAddBlocksAtEnd ) {
                        xdoc.DocumentElement.AppendChild( node.Clone() );
                    }
                    else {
                        // Prepending puts the newest dummy node first, so after three passes the
                        // order is D000003D, D000002D, D000001D, followed by the original
                        // children.
                        xdoc.DocumentElement.InsertBefore( node, xdoc.DocumentElement.FirstChild );
                    }

                    nodenum++;
                    // Length is re-measured from the whole serialized document, so each pass adds
                    // the node markup plus 80 text characters, and the last pass may go past the
                    // minimum.
                    data = xdoc.OuterXml;
                }
            }
            catch(Exception ex) {
                Console.WriteLine("CSOA : {0}",ex.Message);
                return result;
            }

            return data;
        }

        public string Read3appsValue( string section, string key, string value ) {
            return new EagleConfiguration().Get3appsValue( section, key, value );
        }

        public bool Write3appsValue( string section, string key, string value ) {
            return new EagleConfiguration().Write3appsValue( section, key, value );
        }

        /// <summary>
        /// Goes through Send, so when TimesToRepeat is above one the disconnect text is sent
        /// repeatedly through MultiRequester instead of reaching CloseConnectionCallBack.
        /// </summary>
        public string closeExistingCSOASession() {
            Send( "EagleDisconnect", CloseConnectionCallBack );
            return "Disconnect initiated";
        }

        /// <summary>
        /// Needs _form to be set; the response text becomes the session label.
        /// </summary>
        public void CloseConnectionCallBack( string response ) {
            _form.updateSessionLabel(response);
        }
        public bool IsTransient {
            get {
                return false;
            }
        }

        public void OpenLogFile() {
            try {
                string lFilePrefix = "csoa_";
                // Opens only today's file, named csoa_ plus the date as yyyyMMdd plus .log, inside
                // the product data path. A failure to start Notepad is written to the console.
                string CSOALogFileName = System.IO.Path.Combine(CSOAHelper.GetProductDataPath(), lFilePrefix + DateTime.Now.ToString("yyyyMMdd") + ".log");
                System.Diagnostics.Process.Start("notepad.exe", CSOALogFileName);

            }
            catch (Exception ex) {
                System.Console.WriteLine("CSOA: {0}", ex.Message);
            }
        }

        public void OpenExplorer() {
            try {
                System.Diagnostics.Process.Start("explorer.exe", CSOAHelper.GetProductDataPath());

            }
            catch (Exception ex) {
                System.Console.WriteLine("CSOA: {0}", ex.Message);
            }
        }

        public int TimesToRepeat {
            get {
                return _timesToRepeat;
            }
            set {
                // Zero becomes one; negative values are kept, and Send treats them like one
                // because it only repeats above one.
                if( value == 0 ) {
                    _timesToRepeat = 1;
                }
                else
                    _timesToRepeat = value;
            }
        }

        public bool ShowLargeBlockTest {
            get {
                return true;
            }
        }

        public int MinimmBlockSize {
            get {
                return _minimumBlockSize;
            }
            set {
                _minimumBlockSize = value;
            }
        }

        public bool ToAddBlocksAtEnd {
            get {
                return _toAddBlocksAtEnd;
            }
            set {
                _toAddBlocksAtEnd = value;
            }
        }

        public FormCSOA form {
            get {
                return _form;
            }

            set {
                _form = value;
            }
        }

        public int SecondsToRepeat
        {
            get
            {
                return _secondsbetweenrepeat;
            }
            set { _secondsbetweenrepeat = value; }
        }
        public void Dispose()
        {
	 
		    Dispose( true );
		    GC.SuppressFinalize(this);           
	    }


	    /// <summary>
	    /// Only the form reference is released here, and the disposed flag makes any later call do
	    /// nothing.
	    /// </summary>
	    protected virtual void Dispose(bool disposing)
	    {
		    // Check to see if Dispose has already been called.
		    if(!disposed)
		    {
			    if (disposing)
			    {
				    // Dispose managed resources.
                    _form = null;
                   
			    }

                disposed = true;         
            }
        }
    }

}
