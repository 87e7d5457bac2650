/*
 * Builds a desktop window for writing XML request text, sending it on a background task through
 * the view object and showing the response with the time it took. Menu handlers ask for values
 * through FormInput and build a request whose query name carries the license key read in the
 * constructor. When large block testing is on, the view wraps that request. Repeat items also ask
 * for a count and an interval, then call the send handler directly. A KPC00050 value taken from
 * any response is kept and placed in later CartItem and TotalSubtotal requests. Window position,
 * size and split are read from the 3APPS configuration at load and written back on close.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DalteVik.SharedCSOA
{
    /// <summary>
    /// Form that holds all request and response state for the tool; the view object does the actual
    /// sending and configuration access.
    /// </summary>
    public class FormCSOA : Form
    {
        /// <summary>
        /// Stays null until the constructor creates it after InitializeComponent, so no handler
        /// that uses it can run before then.
        /// </summary>
        IViewCSOA viewCSOA = null;
        
        /// <summary>
        /// Set in the constructor to the most recently built form, so other code can reach the
        /// window without a reference.
        /// </summary>
        public static FormCSOA csoaTestTool;
        // Each Send() runs on a spawned thread.  This is used on the main gui thread
        // invokes update Response from the spawned thread.
        private Action<String> updateCallBack;
        /// <summary>
        /// Replaced by a new, started instance on each send and stopped when the response arrives,
        /// so the time shown runs from the latest click.
        /// </summary>
        private Stopwatch stopwatch;
        /// <summary>
        /// Whole percentage of the inner split container's width taken by the request panel;
        /// updated when the splitter moves and saved as the fifth configuration field.
        /// </summary>
        private int Split = 50; // percentage of top and bottom panel
        /// <summary>
        /// Last KPC00050 value read from a response. It stays empty until a response carries one,
        /// and it is written into the CartItem and TotalSubtotal requests.
        /// </summary>
        private string _KPC0050 = string.Empty;
        /// <summary>
        /// Read before InitializeComponent runs, because the designer code builds menu texts by
        /// joining this key to the query names.
        /// </summary>
        public string LICENSEKEY = string.Empty;
        /// <summary>
        /// Large block label text from the last large block dialog, for example "Large Block
        /// 5,000E"; copied to the indicator label when a request is wrapped.
        /// </summary>
        string labelLargeboxtextIndicator = string.Empty;

        /// <summary>
        /// Field initializer, so it exists before the constructor body reads the license with it.
        /// </summary>
        ILicenseHelperCSOA licenseHelper = new LicenseHelperCSOA();

        /// <summary>
        /// Order matters here: the license must be read before InitializeComponent, and the view
        /// must exist before any handler can use it.
        /// </summary>
        public FormCSOA()
        {
            LICENSEKEY = licenseHelper.ReadCsoaLicense();
            InitializeComponent();

            // The request box starts empty, so Send starts disabled.
            this.IsSendButtonEnabled();

            csoaTestTool = this;
            viewCSOA = new ViewCSOA();
            // Gives the view a back reference to this window.
            viewCSOA.form = this;

            // Handed to every Send call so the background task can report its result.
            updateCallBack = UpdateResponseText;
                        
            exitToolStripMenuItem.Text = viewCSOA.ExitText;
            this.Text = viewCSOA.ApplicationName;
            // Formatting starts on, so typed and received XML is indented by default.
            formatHEXMLToolStripMenuItem.CheckState = CheckState.Checked;
            // Clears the designer placeholder text "Indicator".
            labelLargeBlockIndicator.Text = string.Empty;
        }

        /// <summary>
        /// Switches the Send button between "Send" and "Cancel"; the button text itself is the only
        /// record of which mode the form is in.
        /// </summary>
        public void ChangeSendState()
        {
            if(Send.InvokeRequired)
            {
                // When called off the UI thread, the same method runs again on the UI thread. The
                // return keeps the toggle from happening twice.
                this.Invoke(new Action(ChangeSendState));
                return;
            }

            // Going back to "Send" also clears the view's cancel flag, so the next repeat run does
            // not start already cancelled.
            if (Send.Text == "Cancel")
            {
                Send.Text = "Send";
                viewCSOA.TaskCancelled = false;
            }
            else
            {
                Send.Text = "Cancel";
            }
        }
            
        /// <summary>
        /// Runs twice when called from the send task: once on that thread, then again through
        /// Invoke on the UI thread. The stopwatch is stopped first, so the wait for the UI thread
        /// is not timed, and stopping it the second time has no effect.
        /// </summary>
        public void UpdateResponseText(String message)
        {
            stopwatch.Stop();
            
            if (this.ResponseZZserver.InvokeRequired)
            {
                StringArgReturningVoidDelegate d = new StringArgReturningVoidDelegate(UpdateResponseText);
                // Invoke blocks the send task until the UI thread has shown the message.
                this.Invoke(d, new object[] { message });
            }
            else
            {
                if (formatHEXMLToolStripMenuItem.Checked)
                {
                    // Text that is not well formed XML is shown as received.
                    message = FormatHexml(message);
                }
                // Clears the highlight colour that buttonClick_Send set while waiting.
                ResponseZZserver.BackColor = Color.Empty;
                ResponseZZserver.Text = message;
                labelTimeElapsed.Text = stopwatch.ElapsedMilliseconds.ToString() + " ms";
                // Any response that mentions KPC00050 replaces the stored value. When the text
                // holds no single matching field or does not parse, the stored value becomes
                // empty.
                if (message.Contains("KPC00050"))
                {
                    _KPC0050 = GetKPC0050Response(message, "KPC00050");
                }                
            }
        }

        public String GetKPC0050Response(String response, String attributeValue)
        {
            string result = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the text are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(response);
                // The attribute value is placed inside single quotes in the XPath, so a value
                // containing an apostrophe makes the expression fail and lands in the catch.
                XmlNodeList nodes = doc.SelectNodes("//R/F[@I='" + attributeValue + "']");
                if (nodes.Count == 1)
                {
                    // InnerText joins the text of all descendants, so a field with child elements
                    // yields their text run together.
                    result = nodes.Item(0).InnerText;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("CSOA : {0}", e.Message);
            }

            return result;
        }

        /// <summary>
        /// Pretty prints XML by writing the parsed document to an indenting writer over a memory
        /// stream and reading the stream back as text. Input that is not well formed, including an
        /// empty string, comes back unchanged through the XmlException catch.
        /// </summary>
        public String FormatHexml(String hexml)
        {
            string prettyXml = "";

            MemoryStream mStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(mStream, Encoding.UTF8);
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;

            try
            {
                // Load the XmlDocument with the XML.
                document.LoadXml(hexml);

                // Two spaces per nesting level, for example a child F of Q starts on its own line
                // indented by two spaces.
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 2;

                // Write the XML into a formatting XmlTextWriter
                document.WriteContentTo(writer);
                // Flushing pushes the writer's buffered output into the stream; without it the
                // read after the rewind could return partial text.
                writer.Flush();
                mStream.Flush();

                // Have to rewind the MemoryStream in order to read
                // its contents.
                mStream.Position = 0;

                // Read MemoryStream contents into a StreamReader.
                StreamReader sReader = new StreamReader(mStream);

                // Extract the text from the StreamReader.
                String formattedXml = sReader.ReadToEnd();

                // Only reached when parsing and writing succeeded.
                prettyXml = formattedXml;

                mStream.Close();
                writer.Close();
            }
            catch (XmlException)
            {
                // Not well-formed: show the text unchanged
                return hexml;
            }

            mStream = null;
            writer = null;

            return prettyXml;
        }

        /// <summary>
        /// Runs on every splitter drag. Integer division truncates, so 301 in a 600 wide container
        /// also stores 50.
        /// </summary>
        private void splitContainer_Moved(object sender, SplitterEventArgs e)
        {
            // The splitter position is stored as a whole percentage of the split container's
            // width, so it can be reapplied at another size. For example, SplitX 300 in a 600 wide
            // container gives 300*100/600 = 50.
            Split = e.SplitX * 100 / this.splitContainer.Width;
        }

        // Write the size to the 3APPS configuration file;
        private void WriteSizeToConfiguration()
        {
            // form is minimized, other values are no reliable
            if (this.WindowState == FormWindowState.Minimized)
                return;

            // write the screen coordinates at exit
            // The five comma separated fields are X, Y, width, height and split percent.
            // RePositionScreen rejects any value that does not have exactly five fields.
            var value = string.Format("{0},{1},{2},{3},{4}", this.Location.X, this.Location.Y, this.Width, this.Height, Split);
            // Stored under section "CSOA", key "FormTest"; RePositionScreen reads the same pair.
            viewCSOA.Write3appsValue("CSOA", "FormTest", value);
        }

        // Sanity check on the size saved in the 3APPS configuration file;
        // If anything seems strange, keep the default position and size.
        // This way you can always get back if CSOA starts non-visible on another monitor or distant location
        private void RePositionScreen()
        {
            // An empty default means a first run leaves the designer size, position and split
            // unchanged.
            var value = viewCSOA.Read3appsValue("CSOA", "FormTest", "");

            try
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    // Any count other than five fields is ignored, and the window keeps its
                    // defaults.
                    var setting = value.Split(',');
                    if (setting.Length == 5)
                    {
                        // A field that is not an integer makes int.Parse throw; the outer catch
                        // then leaves everything not yet applied at its default.
                        var cr = new System.Drawing.Rectangle(int.Parse(setting[0]), int.Parse(setting[1]), int.Parse(setting[2]), int.Parse(setting[3]));
                        // The limits come from the screen the window currently sits on, not from
                        // the screen where it was saved.
                        var s = Screen.FromControl(this);
                        var xmax = s.WorkingArea.Width;
                        var ymax = s.WorkingArea.Height;

                        // Don't check height and width when smaller sometimes a frame with height zero is (incorrect) returned.
                        if (cr.Width > xmax || cr.Height > ymax)
                            return;

                        // Size is applied before the position check. For example, 1500,100,800,600
                        // on a 1920x1080 working area restores 800x600, but 1500+800 = 2300 > 1920
                        // keeps the default location and split.
                        this.Size = new Size(cr.Width, cr.Height);

                        // Only the working area's width and height are compared, with its origin
                        // taken as 0,0.
                        if (cr.X < 0 || cr.Y < 0 || (cr.X + cr.Width) > xmax || (cr.Y + cr.Height) > ymax)
                            return;
                        
                        // The split is restored only after the location passes its check.
                        this.Location = new System.Drawing.Point(cr.X, cr.Y);
                        // The split percentage is converted back to pixels of the container. For
                        // example, 50 percent of a 600 wide container gives 600*50/100 = 300. A
                        // value outside the panel minimum sizes throws, and the empty catch
                        // swallows it.
                        this.splitContainer.SplitterDistance = this.splitContainer.Width * int.Parse(setting[4]) / 100;
                    }
                }
            } catch (Exception) {}

        }

        /// <summary>
        /// Any non-empty text, whitespace included, enables Send.
        /// </summary>
        private void IsSendButtonEnabled()
        {
            if (!string.IsNullOrEmpty(RequestZZserver.Text))
            {
                Send.Enabled = true;
            }
            else
            {
                Send.Enabled = false;
            }
        }

        /// <summary>
        /// TextChanged handler for the request box. Every edit clears the response and time, since
        /// they no longer match the request.
        /// </summary>
        private void RequestChanged(object sender, EventArgs e)
        {
            IsSendButtonEnabled();
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;

            if (formatHEXMLToolStripMenuItem.Checked)
            {
                // Text already formatted is left alone, so typing in it keeps the caret. New
                // formatting is written back with the caret kept at its place; assigning Text
                // raises TextChanged, which re-enters this handler with the formatted text.
                string formatted = FormatHexml(RequestZZserver.Text);
                // When the text is not XML, FormatHexml returns it unchanged, so nothing is
                // written back and no further event fires.
                if (formatted != RequestZZserver.Text)
                {
                    int caret = RequestZZserver.SelectionStart;
                    RequestZZserver.Text = formatted;
                    // Keeps the caret within the new text: a caret at 40 in text that formats to
                    // 30 characters goes to 30.
                    RequestZZserver.SelectionStart = Math.Min(caret, formatted.Length);
                }
            }
        }

        /// <summary>
        /// Send handler, also called directly by the Repeat menu items. While a repeat run is set
        /// up (TimesToRepeat above 1) and the button reads "Cancel", a click only raises the cancel
        /// flag and sends nothing.
        /// </summary>
        private void buttonClick_Send(object sender, EventArgs e)
        {
            // Is this a repeat send?
            if (viewCSOA.TimesToRepeat > 1)
            {
                // is the current status of the button Canel?
                if (Send.Text == "Cancel")
                {
                    viewCSOA.TaskCancelled = true;
                    return;
                }
            }

            // Highlight shown while waiting; UpdateResponseText clears it when the response
            // arrives.
            ResponseZZserver.BackColor = Color.FromArgb(18, 195, 244); 
            ResponseZZserver.Text = string.Empty;

            // A new stopwatch per click, stopped by UpdateResponseText.
            stopwatch = new Stopwatch();
            stopwatch.Start();
            // The send runs off the UI thread, with the request read here on the UI thread. Its
            // result comes back through updateCallBack, which marshals to the UI thread.
            string request = RequestZZserver.Text;
            // The Task runs on the thread pool, so the UI stays responsive while Send blocks on
            // the network.
            Task task = new Task(() => viewCSOA.Send(request, updateCallBack));
            task.Start();

            // Clears any message left by closing the session.
            sessionStatus.Text = "";

            if (formatHEXMLToolStripMenuItem.Checked)
            {
                // The box is reformatted after the task has started; the task sends the text read
                // above.
                RequestZZserver.Text = FormatHexml(RequestZZserver.Text);
            }

         }

        /// <summary>
        /// Clearing the request box fires RequestChanged, which also disables Send.
        /// </summary>
        private void buttonClick_Clear(object sender, EventArgs e)
        {
            RequestZZserver.Text = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
        }


        /// <summary>
        /// Load runs after the constructor, so saved settings override the designer size and split.
        /// </summary>
        private void form_Load(object sender, EventArgs e)
        {
            RePositionScreen();
        }

        /// <summary>
        /// Saved on close so the next start can restore the layout.
        /// </summary>
        private void form_Closed(object sender, FormClosedEventArgs e)
        {
            WriteSizeToConfiguration();
        }

        private void form_Resize(object sender, EventArgs e) { 
          
        }

        /// <summary>
        /// Builds an ItemReadDetail request from four prompts. A field is left out when its value
        /// is empty or only whitespace, but a value that is kept is inserted untrimmed.
        /// </summary>
        private void daltevikItemReadDetailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
            
            String[] input;
            String hexml = string.Empty;
            // A result with a length other than four leaves hexml empty, so the request box is
            // cleared.
            input = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog?" });
            if (input.Length == 4)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                // The query name is the license key joined to the operation name; a key "X" gives
                // "XItemReadDetail".
                sb.Append("<Q I=\"" + LICENSEKEY + "ItemReadDetail\">");
                if (!string.IsNullOrEmpty(input[0].Trim()))
                    sb.Append("<F I=\"INRD0005\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1].Trim()))
                    sb.Append("<F I=\"INRD0006\">" + input[1] + "</F>");
                if (!string.IsNullOrEmpty(input[2].Trim()))
                    sb.Append("<F I=\"INRD0001\">" + input[2] + "</F>");
                if(!string.IsNullOrEmpty(input[3].Trim()))
                    sb.Append("<F I=\"INRD0004\">" + input[3] + "</F>");                
                sb.Append("</Q>");
                hexml = sb.ToString();

                // Wrapping happens only while the large block menu item is checked, which the
                // large block dialog sets.
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    hexml = viewCSOA.CreateLargeBlock(hexml);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }


            }
            // Assigning the text fires RequestChanged, which updates Send and may reformat the
            // request.
            RequestZZserver.Text = hexml;
        }

        /// <summary>
        /// Builds a CartPriceInquiry request. Item, store, quantity, partner and catalog values go
        /// into one KPCP0101 field, each preceded by a caret. These checks do not trim, so
        /// whitespace counts as a value.
        /// </summary>
        private void kPosDaltevikPriceInquiryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;

            String[] input;
            String hexml = string.Empty;
            input = FormInput.GetInput(new string[] { "Customer", "Item", "Store", "Quantity", "Partner/Affiliate", "Check Catalog?" });
            if (input.Length == 6)
            {                
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"KPos" + LICENSEKEY + "CartPriceInquiry\">");

                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"KPCP0001\">" + input[0] + "</F>");

                // With no partner and no catalog, the field is only three entries long: item "I1",
                // store "S2", quantity "3" give "^I1^S2^3". When all three are empty, the field is
                // left out.
                if (string.IsNullOrEmpty(input[4]) && string.IsNullOrEmpty(input[5]))
                {
                    if ((!string.IsNullOrEmpty(input[1])) || (!string.IsNullOrEmpty(input[2])) || (!string.IsNullOrEmpty(input[3])))
                    {
                        sb.Append("<F I=\"KPCP0101\">^" + input[1] + "^" + input[2] + "^" + input[3] + "</F>");
                    }
                }
                else
                {
                    // With a partner but no catalog, the result is "^I1^S2^3^P". With a catalog
                    // "Y" and no partner, it is "^I1^S2^3^^Y", keeping an empty partner slot.
                    if (string.IsNullOrEmpty(input[5])) //if the catalog is empty
                    {
                        sb.Append("<F I=\"KPCP0101\">^" + input[1] + "^" + input[2] + "^" + input[3] + "^" + input[4] + "</F>");
                    }
                    else
                    {
                        sb.Append("<F I=\"KPCP0101\">^" + input[1] + "^" + input[2] + "^" + input[3] + "^" + input[4] + "^" + input[5] + "</F>");
                    }
                }

                sb.Append("</Q>");
                hexml = sb.ToString();

                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    hexml = viewCSOA.CreateLargeBlock(hexml);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }
            }

            RequestZZserver.Text = hexml;
        }

        /// <summary>
        /// Builds a BeginSubtotal request from customer and store. Two fixed fields are always
        /// added, whatever was entered.
        /// </summary>
        private void kPosDaltevikBeginSubtotalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;

            String[] input;
            String hexml = string.Empty;

            input = FormInput.GetInput(new string[] { "Customer", "Store" });
            if (input.Length == 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"KPos" + LICENSEKEY + "BeginSubtotal\">");
                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"KPC10001\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1]))
                    sb.Append("<F I=\"KPC10003\">" + input[1] + "</F>");
                // Fixed description text and a fixed Y flag, sent with every BeginSubtotal.
                sb.Append("<F I=\"KPC10005\">CSOA Diagnostic Test</F>");
                sb.Append("<F I=\"KPC50502\">Y</F>");
                sb.Append("</Q>");
                hexml = sb.ToString();

                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    hexml = viewCSOA.CreateLargeBlock(hexml);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }
            }
            RequestZZserver.Text = hexml;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds a CartItem request. The stored KPC00050 value is always included, even when
        /// empty. A value appears only after a response carrying it, such as one sent after
        /// BeginSubtotal.
        /// </summary>
        private void kPosDaltevikItemToolStripMenuItem_Click(object sender, EventArgs e)
        {

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;

            String[] input;
            String hexml = string.Empty;

            input = FormInput.GetInput(new string[] { "Item", "Store", "Quanity", "Partner/Affiliate", "Check Catalog?" });
            if (input.Length == 5)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"KPos" + LICENSEKEY + "CartItem\">");
                sb.Append("<F I=\"KPC00050\">" + _KPC0050 + "</F>");
                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"KPC20101\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1]))
                    sb.Append("<F I=\"KPC20103\">" + input[1] + "</F>");
                if (!string.IsNullOrEmpty(input[2]))
                    sb.Append("<F I=\"KPC20104\">" + input[2] + "</F>");
                if (!string.IsNullOrEmpty(input[3]))
                    sb.Append("<F I=\"KPC20125\">" + input[3] + "</F>");
                if (!string.IsNullOrEmpty(input[4]))
                    sb.Append("<F I=\"KPC20126\">" + input[4] + "</F>");
                sb.Append("</Q>");
                hexml = sb.ToString();

                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    hexml = viewCSOA.CreateLargeBlock(hexml);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }
            }
            RequestZZserver.Text = hexml;
        }

        /// <summary>
        /// Needs no prompt: the request carries only the stored KPC00050 value, which becomes an
        /// empty field when no response has supplied one.
        /// </summary>
        private void kPosDaltevikTotalSubtotalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String hexml = string.Empty;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;

            hexml = "<?xml version=\"1.0\"?>" +
                    "<Q I=\"KPos" + LICENSEKEY + "TotalSubtotal\">" +
                                "<F I=\"KPC00050\">" + _KPC0050 + "</F>" +
                    "</Q>";

            if (largeBlockTestingToolStripMenuItem.Checked)
            {
                hexml = viewCSOA.CreateLargeBlock(hexml);
                labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
            }
            RequestZZserver.Text = hexml;

        }

        /// <summary>
        /// Builds a CustomerRead request from three prompts. Unlike the item handlers, it leaves
        /// the large block label as it was, even when wrapping is applied.
        /// </summary>
        private void daltevikCustomerReadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String[] input;
            String hexml = string.Empty;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;

            input = FormInput.GetInput(new string[] { "Customer Number", "Job Number", "Store" });
            if (input.Length == 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"" + LICENSEKEY + "CustomerRead\">");
                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"CR000001\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1]))
                    sb.Append("<F I=\"CR000002\">" + input[1] + "</F>");
                if (!string.IsNullOrEmpty(input[2]))
                    sb.Append("<F I=\"CRREA001\">" + input[2] + "</F>");
                sb.Append("</Q>");
                hexml = sb.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    hexml = viewCSOA.CreateLargeBlock(hexml);
                }
            }
            RequestZZserver.Text = hexml;
        }

        /// <summary>
        /// Same fields and prompts as ItemReadDetail under the ItemReadHistoryAndPromotion query
        /// name, but empty checks here do not trim.
        /// </summary>
        private void daltevikItemReadHistoryAndPromotionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String[] input;
            String hexml = string.Empty;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;

            input = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog" });
            if (input.Length == 4)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"" + LICENSEKEY + "ItemReadHistoryAndPromotion\">");
                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"INRD0005\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1]))
                    sb.Append("<F I=\"INRD0006\">" + input[1] + "</F>");
                if (!string.IsNullOrEmpty(input[2]))
                    sb.Append("<F I=\"INRD0001\">" + input[2] + "</F>");
                if (!string.IsNullOrEmpty(input[3]))
                    sb.Append("<F I=\"INRD0004\">" + input[3] + "</F>");
                sb.Append("</Q>");
                hexml = sb.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    hexml = viewCSOA.CreateLargeBlock(hexml);
                }
            }
            RequestZZserver.Text = hexml;
        }

        /// <summary>
        /// The view decides which file to open.
        /// </summary>
        private void viewLogFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            viewCSOA.OpenLogFile();
        }

        private void exploreLogDirectoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            viewCSOA.OpenExplorer();
        }

        /// <summary>
        /// Asks for a minimum block size and where to add fields. A size that is not a number
        /// parses to 0, which turns large block testing off. Dismissing the dialog changes nothing.
        /// </summary>
        private void largeBlockTestingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String[] input;
            int BlockSize;
            input = FormInput.GetInput(new string[] { "Minimum Block Size", "Add fields at the end, or the beginning?" });
            if (input.Length == 2)
            {
                BlockSize = 0;
                Int32.TryParse(input[0], out BlockSize);
                viewCSOA.MinimmBlockSize = BlockSize;
                if (viewCSOA.MinimmBlockSize <= 0)
                {
                    largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
                }
                else
                {
                    // The check mark is set only here and in the Repeat handlers; the item has no
                    // CheckOnClick, so clicking it just reopens this dialog.
                    largeBlockTestingToolStripMenuItem.CheckState = CheckState.Checked;
                }
                // Any answer starting with "e" or "E" adds at the end; anything else, including an
                // empty answer, adds at the beginning. For example, "5000" and "end" give the
                // label "Large Block 5,000E" with a comma group separator.
                if (input[1].ToLower().StartsWith("e"))
                {
                    viewCSOA.ToAddBlocksAtEnd = true;
                    labelLargeboxtextIndicator = "Large Block " + string.Format("{0:n0}", BlockSize) + "E";
                }
                else
                {
                    viewCSOA.ToAddBlocksAtEnd = false;
                    labelLargeboxtextIndicator = "Large Block " + string.Format("{0:n0}", BlockSize) + "B";
                }
            }
        }

        /// <summary>
        /// Shows the result of closing the session, except for the exact text "Disconnect
        /// initiated".
        /// </summary>
        private void closeCSOAConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String result = viewCSOA.closeExistingCSOASession();
            if (result != "Disconnect initiated")
            {
                updateSessionLabel(result);
            }
        }

        /// <summary>
        /// Sets the label without marshalling, so unlike ChangeSendState it must be called on the
        /// UI thread.
        /// </summary>
        public void updateSessionLabel(string response)
        {
            sessionStatus.Text = response;
        }

        /// <summary>
        /// Builds a CustomerPrivateLabelCardsGet request from customer and job number.
        /// </summary>
        private void daltevikCustomerPrivateLableCardsGetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String[] input;
            String hexml = string.Empty;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;

            input = FormInput.GetInput(new string[] { "Customer Number", "Job Number" });
            if (input.Length == 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"" + LICENSEKEY + "CustomerPrivateLabelCardsGet\">");
                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"CRPLC001\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1]))
                    sb.Append("<F I=\"CRPLC002\">" + input[1] + "</F>");
                sb.Append("</Q>");
                hexml = sb.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    hexml = viewCSOA.CreateLargeBlock(hexml);
                }
            }
            RequestZZserver.Text = hexml;
        }

        /// <summary>
        /// Repeat version of ItemReadDetail. Large block is switched off first, the request is
        /// built, and the repeat settings are asked for. Then buttonClick_Send is called directly,
        /// so one click both fills the box and sends.
        /// </summary>
        private void daltevikItemReadDetailToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            //Disable Large Block process for the repeat opererations.
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
                        
            String[] input;
            String hexml = string.Empty;
            input = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog?" });
            if (input.Length == 4)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"" + LICENSEKEY + "ItemReadDetail\">");
                if (!string.IsNullOrEmpty(input[0].Trim()))
                    sb.Append("<F I=\"INRD0005\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1].Trim()))
                    sb.Append("<F I=\"INRD0006\">" + input[1] + "</F>");
                if (!string.IsNullOrEmpty(input[2].Trim()))
                    sb.Append("<F I=\"INRD0001\">" + input[2] + "</F>");
                if (!string.IsNullOrEmpty(input[3].Trim()))
                    sb.Append("<F I=\"INRD0004\">" + input[3] + "</F>");
                sb.Append("</Q>");
                hexml = sb.ToString();
                // Asked only after the request prompt is confirmed; otherwise the previous repeat
                // settings stay in place.
                ShowRepeatDialogBox();
           }

            RequestZZserver.Text = hexml;
            buttonClick_Send(sender, e);
        }

        /// <summary>
        /// Repeat version of the price inquiry, with the same KPCP0101 layout as the Service menu
        /// handler.
        /// </summary>
        private void kPosDaltevikPriceInquiryToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            //Disable Large Block process for the repeat opererations.
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;

            String[] input;
            String hexml = string.Empty;
            input = FormInput.GetInput(new string[] { "Customer", "Item", "Store", "Quantity", "Partner/Affiliate", "Check Catalog?" });
            if (input.Length == 6)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"KPos" + LICENSEKEY + "CartPriceInquiry\">");

                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"KPCP0001\">" + input[0] + "</F>");

                if (string.IsNullOrEmpty(input[4]) && string.IsNullOrEmpty(input[5]))
                {
                    if ((!string.IsNullOrEmpty(input[1])) || (!string.IsNullOrEmpty(input[2])) || (!string.IsNullOrEmpty(input[3])))
                    {
                        sb.Append("<F I=\"KPCP0101\">^" + input[1] + "^" + input[2] + "^" + input[3] + "</F>");
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(input[5])) //if the catalog is empty
                    {
                        sb.Append("<F I=\"KPCP0101\">^" + input[1] + "^" + input[2] + "^" + input[3] + "^" + input[4] + "</F>");
                    }
                    else
                    {
                        sb.Append("<F I=\"KPCP0101\">^" + input[1] + "^" + input[2] + "^" + input[3] + "^" + input[4] + "^" + input[5] + "</F>");
                    }
                }

                sb.Append("</Q>");
                hexml = sb.ToString();
                ShowRepeatDialogBox();
            }

            RequestZZserver.Text = hexml;
            buttonClick_Send(sender, e);
        }

        /// <summary>
        /// Repeat version of CustomerPrivateLabelCardsGet with the same two prompts.
        /// </summary>
        private void daltevikCustomerPrivateLableCardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //Disable Large Block process for the repeat opererations.
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;

            String[] input;
            String hexml = string.Empty;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;

            input = FormInput.GetInput(new string[] { "Customer Number", "Job Number" });
            if (input.Length == 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"" + LICENSEKEY + "CustomerPrivateLabelCardsGet\">");
                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"CRPLC001\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1]))
                    sb.Append("<F I=\"CRPLC002\">" + input[1] + "</F>");
                sb.Append("</Q>");
                hexml = sb.ToString();
                ShowRepeatDialogBox();
            }

            RequestZZserver.Text = hexml;
            buttonClick_Send(sender, e);
        }

        /// <summary>
        /// Stores the repeat count and the seconds between repeats on the view. TryParse writes 0
        /// when it fails, so a value that is not a number becomes 0, not 1. Dismissing the dialog
        /// keeps the previous values.
        /// </summary>
        private void ShowRepeatDialogBox()
        {
            String[] input;
            int val;
            input = FormInput.GetInput(new string[] { "Times to Repeat", "Seconds between Repeats" });
            if (input.Length == 2)
            {
                val = 1;
                Int32.TryParse(input[0], out val);
                viewCSOA.TimesToRepeat = val;
                val = 1;
                Int32.TryParse(input[1], out val);
                viewCSOA.SecondsToRepeat = val;
            } 
        }

        /// <summary>
        /// Repeat version of ItemReadHistoryAndPromotion; like its Service counterpart, it does not
        /// trim values before the empty checks.
        /// </summary>
        private void daltevikItemReadHistoryAndPromotionToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            //Disable Large Block process for the repeat opererations.
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;

            String[] input;
            String hexml = string.Empty;

            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;

            input = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog" });
            if (input.Length == 4)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append("<Q I=\"" + LICENSEKEY + "ItemReadHistoryAndPromotion\">");
                if (!string.IsNullOrEmpty(input[0]))
                    sb.Append("<F I=\"INRD0005\">" + input[0] + "</F>");
                if (!string.IsNullOrEmpty(input[1]))
                    sb.Append("<F I=\"INRD0006\">" + input[1] + "</F>");
                if (!string.IsNullOrEmpty(input[2]))
                    sb.Append("<F I=\"INRD0001\">" + input[2] + "</F>");
                if (!string.IsNullOrEmpty(input[3]))
                    sb.Append("<F I=\"INRD0004\">" + input[3] + "</F>");                
                sb.Append("</Q>");
                hexml = sb.ToString();
                ShowRepeatDialogBox();
            }
            
            RequestZZserver.Text = hexml;
            buttonClick_Send(sender, e);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees designer components only on an explicit dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. Menu texts include LICENSEKEY, and both request and response panels
        /// have a 296 pixel minimum in a 600 wide split set at 300. The request box's 40000
        /// MaxLength limits typing only, not text assigned in code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCSOA));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.daltevikItemReadDetailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.kPosDaltevikPriceInquiryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.kPosDaltevikBeginSubtotalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.kPosDaltevikItemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.kPosDaltevikTotalSubtotalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.daltevikCustomerReadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.repeatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.daltevikItemReadDetailToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.kPosDaltevikPriceInquiryToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.daltevikCustomerPrivateLableCardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.formatHEXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewLogFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exploreLogDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.largeBlockTestingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeCSOAConnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.labelLargeBlockIndicator = new System.Windows.Forms.Label();
            this.Send = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.RequestZZserver = new System.Windows.Forms.TextBox();
            this.labelTimeElapsed = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.sessionStatus = new System.Windows.Forms.Label();
            this.ResponseZZserver = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.menuStrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer);
            this.splitContainer1.Size = new System.Drawing.Size(600, 394);
            this.splitContainer1.SplitterDistance = 25;
            this.splitContainer1.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.serviceToolStripMenuItem,
            this.repeatToolStripMenuItem,
            this.toolsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(600, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(67, 22);
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // serviceToolStripMenuItem
            // 
            this.serviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.daltevikItemReadDetailToolStripMenuItem,
            this.kPosDaltevikPriceInquiryToolStripMenuItem,
            this.kPosDaltevikBeginSubtotalToolStripMenuItem,
            this.kPosDaltevikItemToolStripMenuItem,
            this.kPosDaltevikTotalSubtotalToolStripMenuItem,
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem,
            this.daltevikCustomerReadToolStripMenuItem,
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem});
            this.serviceToolStripMenuItem.Name = "serviceToolStripMenuItem";
            this.serviceToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this.serviceToolStripMenuItem.Text = "&Service";
            // 
            // daltevikItemReadDetailToolStripMenuItem
            // 
            this.daltevikItemReadDetailToolStripMenuItem.Name = "daltevikItemReadDetailToolStripMenuItem";
            this.daltevikItemReadDetailToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikItemReadDetailToolStripMenuItem.Text = this.LICENSEKEY + "ItemReadDetail";
            this.daltevikItemReadDetailToolStripMenuItem.Click += new System.EventHandler(this.daltevikItemReadDetailToolStripMenuItem_Click);
            // 
            // kPosDaltevikPriceInquiryToolStripMenuItem
            // 
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Name = "kPosDaltevikPriceInquiryToolStripMenuItem";
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Text = "KPos" + this.LICENSEKEY + "CartPriceInquiry";
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikPriceInquiryToolStripMenuItem_Click);
            // 
            // kPosDaltevikBeginSubtotalToolStripMenuItem
            // 
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Name = "kPosDaltevikBeginSubtotalToolStripMenuItem";
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Text = "KPos" + this.LICENSEKEY + "BeginSubtotal";
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikBeginSubtotalToolStripMenuItem_Click);
            // 
            // kPosDaltevikItemToolStripMenuItem
            // 
            this.kPosDaltevikItemToolStripMenuItem.Name = "kPosDaltevikItemToolStripMenuItem";
            this.kPosDaltevikItemToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikItemToolStripMenuItem.Text = "KPos" + this.LICENSEKEY + "CartItem";
            this.kPosDaltevikItemToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikItemToolStripMenuItem_Click);
            // 
            // kPosDaltevikTotalSubtotalToolStripMenuItem
            // 
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Name = "kPosDaltevikTotalSubtotalToolStripMenuItem";
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Text = "KPos" + this.LICENSEKEY + "TotalSubtotal";
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikTotalSubtotalToolStripMenuItem_Click);
            // 
            // daltevikCustomerPrivateLableCardsGetToolStripMenuItem
            // 
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Name = "daltevikCustomerPrivateLableCardsGetToolStripMenuItem";
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Text = this.LICENSEKEY + "CustomerPrivateLabelCardsGet";
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Click += new System.EventHandler(this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem_Click);
            // 
            // daltevikCustomerReadToolStripMenuItem
            // 
            this.daltevikCustomerReadToolStripMenuItem.Name = "daltevikCustomerReadToolStripMenuItem";
            this.daltevikCustomerReadToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikCustomerReadToolStripMenuItem.Text = "" + this.LICENSEKEY + "CustomerRead";
            this.daltevikCustomerReadToolStripMenuItem.Click += new System.EventHandler(this.daltevikCustomerReadToolStripMenuItem_Click);
            // 
            // daltevikItemReadHistoryAndPromotionToolStripMenuItem
            // 
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem.Name = "daltevikItemReadHistoryAndPromotionToolStripMenuItem";
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem.Text = this.LICENSEKEY + "ItemReadHistoryAndPromotion";
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem.Click += new System.EventHandler(this.daltevikItemReadHistoryAndPromotionToolStripMenuItem_Click);
            // 
            // repeatToolStripMenuItem
            // 
            this.repeatToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.daltevikItemReadDetailToolStripMenuItem1,
            this.kPosDaltevikPriceInquiryToolStripMenuItem1,
            this.daltevikCustomerPrivateLableCardToolStripMenuItem,
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1});
            this.repeatToolStripMenuItem.Name = "repeatToolStripMenuItem";
            this.repeatToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            this.repeatToolStripMenuItem.Text = "Repeat";
            // 
            // daltevikItemReadDetailToolStripMenuItem1
            // 
            this.daltevikItemReadDetailToolStripMenuItem1.Name = "daltevikItemReadDetailToolStripMenuItem1";
            this.daltevikItemReadDetailToolStripMenuItem1.Size = new System.Drawing.Size(270, 22);
            this.daltevikItemReadDetailToolStripMenuItem1.Text = this.LICENSEKEY + "ItemReadDetail";
            this.daltevikItemReadDetailToolStripMenuItem1.Click += new System.EventHandler(this.daltevikItemReadDetailToolStripMenuItem1_Click);
            // 
            // kPosDaltevikPriceInquiryToolStripMenuItem1
            // 
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Name = "kPosDaltevikPriceInquiryToolStripMenuItem1";
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Text = "KPos" + this.LICENSEKEY + "PriceInquiry";
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Click += new System.EventHandler(this.kPosDaltevikPriceInquiryToolStripMenuItem1_Click);
            // 
            // daltevikCustomerPrivateLableCardToolStripMenuItem
            // 
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Name = "daltevikCustomerPrivateLableCardToolStripMenuItem";
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Text = this.LICENSEKEY + "CustomerPrivateLabelCardsGet";
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Click += new System.EventHandler(this.daltevikCustomerPrivateLableCardToolStripMenuItem_Click);
            // 
            // daltevikItemReadHistoryAndPromotionToolStripMenuItem1
            // 
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1.Name = "daltevikItemReadHistoryAndPromotionToolStripMenuItem1";
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1.Size = new System.Drawing.Size(270, 22);
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1.Text = this.LICENSEKEY + "ItemReadHistoryAndPromotion";
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1.Click += new System.EventHandler(this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.formatHEXMLToolStripMenuItem,
            this.viewLogFileToolStripMenuItem,
            this.exploreLogDirectoryToolStripMenuItem,
            this.largeBlockTestingToolStripMenuItem,
            this.closeCSOAConnectionToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // formatHEXMLToolStripMenuItem
            // 
            this.formatHEXMLToolStripMenuItem.CheckOnClick = true;
            this.formatHEXMLToolStripMenuItem.Name = "formatHEXMLToolStripMenuItem";
            this.formatHEXMLToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.formatHEXMLToolStripMenuItem.Text = "Format HEXML";
            // 
            // viewLogFileToolStripMenuItem
            // 
            this.viewLogFileToolStripMenuItem.Name = "viewLogFileToolStripMenuItem";
            this.viewLogFileToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.viewLogFileToolStripMenuItem.Text = "View Log File";
            this.viewLogFileToolStripMenuItem.Click += new System.EventHandler(this.viewLogFileToolStripMenuItem_Click);
            // 
            // exploreLogDirectoryToolStripMenuItem
            // 
            this.exploreLogDirectoryToolStripMenuItem.Name = "exploreLogDirectoryToolStripMenuItem";
            this.exploreLogDirectoryToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.exploreLogDirectoryToolStripMenuItem.Text = "Explore Log Directory";
            this.exploreLogDirectoryToolStripMenuItem.Click += new System.EventHandler(this.exploreLogDirectoryToolStripMenuItem_Click);
            // 
            // largeBlockTestingToolStripMenuItem
            // 
            this.largeBlockTestingToolStripMenuItem.Name = "largeBlockTestingToolStripMenuItem";
            this.largeBlockTestingToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.largeBlockTestingToolStripMenuItem.Text = "Large Block Testing...";
            this.largeBlockTestingToolStripMenuItem.Click += new System.EventHandler(this.largeBlockTestingToolStripMenuItem_Click);
            // 
            // closeCSOAConnectionToolStripMenuItem
            // 
            this.closeCSOAConnectionToolStripMenuItem.Name = "closeCSOAConnectionToolStripMenuItem";
            this.closeCSOAConnectionToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.closeCSOAConnectionToolStripMenuItem.Text = "Close current connection";
            this.closeCSOAConnectionToolStripMenuItem.Click += new System.EventHandler(this.closeCSOAConnectionToolStripMenuItem_Click);
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.labelLargeBlockIndicator);
            this.splitContainer.Panel1.Controls.Add(this.Send);
            this.splitContainer.Panel1.Controls.Add(this.label2);
            this.splitContainer.Panel1.Controls.Add(this.RequestZZserver);
            this.splitContainer.Panel1MinSize = 296;
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.labelTimeElapsed);
            this.splitContainer.Panel2.Controls.Add(this.sessionStatus);
            this.splitContainer.Panel2.Controls.Add(this.button1);
            this.splitContainer.Panel2.Controls.Add(this.label3);
            this.splitContainer.Panel2.Controls.Add(this.ResponseZZserver);
            this.splitContainer.Panel2MinSize = 296;
            this.splitContainer.Size = new System.Drawing.Size(600, 365);
            this.splitContainer.SplitterDistance = 300;
            this.splitContainer.TabIndex = 0;
            this.splitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer_Moved);
            // 
            // labelLargeBlockIndicator
            // 
            this.labelLargeBlockIndicator.AutoSize = true;
            this.labelLargeBlockIndicator.Location = new System.Drawing.Point(177, 9);
            this.labelLargeBlockIndicator.Name = "labelLargeBlockIndicator";
            this.labelLargeBlockIndicator.Size = new System.Drawing.Size(48, 13);
            this.labelLargeBlockIndicator.TabIndex = 7;
            this.labelLargeBlockIndicator.Text = "Indicator";
            // 
            // Send
            // 
            this.Send.Location = new System.Drawing.Point(96, 3);
            this.Send.Name = "Send";
            this.Send.Size = new System.Drawing.Size(75, 25);
            this.Send.TabIndex = 6;
            this.Send.Text = "Send";
            this.Send.UseVisualStyleBackColor = true;
            this.Send.Click += new System.EventHandler(this.buttonClick_Send);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(3, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Request HEXML";
            // 
            // RequestZZserver
            // 
            this.RequestZZserver.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.RequestZZserver.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RequestZZserver.Location = new System.Drawing.Point(3, 32);
            this.RequestZZserver.Margin = new System.Windows.Forms.Padding(5, 5, 3, 5);
            this.RequestZZserver.MaxLength = 40000;
            this.RequestZZserver.Multiline = true;
            this.RequestZZserver.Name = "RequestZZserver";
            this.RequestZZserver.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.RequestZZserver.Size = new System.Drawing.Size(290, 328);
            this.RequestZZserver.TabIndex = 4;
            this.RequestZZserver.TextChanged += new System.EventHandler(this.RequestChanged);
            // 
            // labelTimeElapsed
            // 
            this.labelTimeElapsed.AutoSize = true;
            this.labelTimeElapsed.Location = new System.Drawing.Point(3, 10);
            this.labelTimeElapsed.Name = "labelTimeElapsed";
            this.labelTimeElapsed.Size = new System.Drawing.Size(0, 13);
            this.labelTimeElapsed.TabIndex = 10;
            // 
            // sessionStatus
            // 
            this.sessionStatus.AutoSize = true;
            this.sessionStatus.Location = new System.Drawing.Point(64, 10);
            this.sessionStatus.Name = "sessionStatus";
            this.sessionStatus.Size = new System.Drawing.Size(48, 13);
            this.sessionStatus.TabIndex = 11;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(118, 4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 25);
            this.button1.TabIndex = 9;
            this.button1.Text = "Clear";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.buttonClick_Clear);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(199, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(95, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Response HEXML";
            // 
            // ResponseZZserver
            // 
            this.ResponseZZserver.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ResponseZZserver.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResponseZZserver.Location = new System.Drawing.Point(6, 33);
            this.ResponseZZserver.Margin = new System.Windows.Forms.Padding(3, 5, 5, 5);
            this.ResponseZZserver.Multiline = true;
            this.ResponseZZserver.Name = "ResponseZZserver";
            this.ResponseZZserver.ReadOnly = true;
            this.ResponseZZserver.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.ResponseZZserver.Size = new System.Drawing.Size(288, 328);
            this.ResponseZZserver.TabIndex = 7;
            // 
            // FormCSOA
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 394);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(616, 274);
            this.Name = "FormCSOA";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.form_Closed);
            this.Load += new System.EventHandler(this.form_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel1.PerformLayout();
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
        /// <summary>
        /// Outer container whose fixed top panel holds the menu strip.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer1;
        /// <summary>
        /// Inner container whose splitter position is tracked in Split.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer;
        /// <summary>
        /// Editable request text; its TextChanged event drives RequestChanged.
        /// </summary>
        private System.Windows.Forms.TextBox RequestZZserver;
        /// <summary>
        /// Read-only, so it changes only through code such as UpdateResponseText.
        /// </summary>
        private System.Windows.Forms.TextBox ResponseZZserver;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Its Text property doubles as the send or cancel state.
        /// </summary>
        private System.Windows.Forms.Button Send;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label sessionStatus;
        /// <summary>
        /// The Clear button, wired to buttonClick_Clear.
        /// </summary>
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem daltevikItemReadDetailToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kPosDaltevikPriceInquiryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kPosDaltevikBeginSubtotalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kPosDaltevikItemToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kPosDaltevikTotalSubtotalToolStripMenuItem;
        /// <summary>
        /// CheckOnClick toggles this item; its state decides whether requests and responses are
        /// formatted.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem formatHEXMLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewLogFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exploreLogDirectoryToolStripMenuItem;
        private System.Windows.Forms.Label labelTimeElapsed;
        /// <summary>
        /// Checked state is set only in code and decides whether service requests are wrapped as
        /// large blocks.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem largeBlockTestingToolStripMenuItem;        
        private System.Windows.Forms.ToolStripMenuItem daltevikCustomerPrivateLableCardsGetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem repeatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem daltevikItemReadDetailToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem kPosDaltevikPriceInquiryToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem daltevikCustomerPrivateLableCardToolStripMenuItem;
        private System.Windows.Forms.Label labelLargeBlockIndicator;
        private System.Windows.Forms.ToolStripMenuItem daltevikCustomerReadToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem daltevikItemReadHistoryAndPromotionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem daltevikItemReadHistoryAndPromotionToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeCSOAConnectionToolStripMenuItem;

        //
        // This is needed by the Task to update the UI elements when called back from the Send();
        // because it is on an another thread.
        delegate void StringArgReturningVoidDelegate(string text);
        #endregion

    }
}
