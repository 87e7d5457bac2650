/*
 * Runs a test window for HEXML requests. Service menu items prompt through FormInput, build a
 * request document and put it in the request box. Send passes that text to the IViewCSOA on a
 * background task, with UpdateResponseText as the callback. The callback returns to the UI thread,
 * shows the reply and its elapsed time, and keeps any KPC00050 value for later CartItem and
 * TotalSubtotal requests. Repeat menu items set a repeat count and delay on the view and send at
 * once, and ChangeSendState flips the Send button between Send and Cancel. Window bounds and
 * splitter percentage are saved to, and restored from, the 3apps value CSOA/FormTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using eConnect;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using DalteVik.SharedCSOA;


namespace DalteVik.SharedCSOA
{
    public class FormCSOA : Form
    {
        /// <summary>
        /// Points to the most recently constructed form; each new instance replaces it.
        /// </summary>
        public static FormCSOA csoaTestTool;
        /// <summary>
        /// Builds large blocks, sends requests, holds the repeat and cancel settings, and reads and
        /// writes 3apps values; the constructor gives it this form through its form member.
        /// </summary>
        private IViewCSOA viewCSOA = null;
        /// <summary>
        /// Set to UpdateResponseText and handed to every send, so the reply is delivered back to
        /// this form.
        /// </summary>
        private Action<string> updateCallBack;
        /// <summary>
        /// A new stopwatch is started on each send; UpdateResponseText stops it and shows its
        /// milliseconds.
        /// </summary>
        private Stopwatch stopwatch;
        /// <summary>
        /// Splitter position as a percentage of the split container width. It starts at 50, is
        /// updated by splitContainer_Moved, and is saved on close as the fifth field.
        /// </summary>
        private int Split = 50;
        /// <summary>
        /// Last KPC00050 value read from a reply. It is empty until one arrives and is sent as it
        /// stands in CartItem and TotalSubtotal requests.
        /// </summary>
        private string _KPC0050 = string.Empty;
        /// <summary>
        /// Large box text indicator
        /// </summary>
        private string labelLargeboxtextIndicator = string.Empty;
        /// <summary>
        /// Read from the license helper in the constructor, then used inside each request name and
        /// menu text.
        /// </summary>
        public string LICENSEKEY;
        private ILicenseHelperCSOA licenseHelper = new LicenseHelperCSOA();
        

        public FormCSOA()
        {
            // Must come before InitializeComponent, because the layout code builds the Service and
            // Repeat menu texts from LICENSEKEY. Read afterwards, those texts would lack it.
            LICENSEKEY = licenseHelper.ReadCsoaLicense();
            InitializeComponent();
            // The request box is still empty here, so this leaves Send disabled.
            IsSendButtonEnabled();
            csoaTestTool = this;
            viewCSOA = new ViewCSOA();
            viewCSOA.form = this;
            updateCallBack = UpdateResponseText;
            exitToolStripMenuItem.Text = viewCSOA.ExitText;
            this.Text = viewCSOA.ApplicationName;
            // Formatting starts on; the item toggles on each click.
            formatHEXMLToolStripMenuItem.CheckState = CheckState.Checked;
            // Clears the placeholder text set during layout.
            labelLargeBlockIndicator.Text = string.Empty;
        }
        /// <summary>
        /// Flips the button between Send and Cancel and can be called from any thread: off the UI
        /// thread it re-invokes itself through Invoke, which waits for the UI thread. Switching
        /// back to Send also resets TaskCancelled, so a cancel does not carry over to the next run.
        /// </summary>
        public void ChangeSendState()
        {
            if (Send.InvokeRequired)
            {
                Invoke(new Action(ChangeSendState));
            }
            else
            {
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


        }
        /// <summary>
        /// Receives the reply, normally from the background send task. The stopwatch is stopped
        /// before the thread check, so the time is taken when the reply arrives; the Invoke pass
        /// stops it again, which has no effect on a stopped stopwatch. On the UI thread the reply
        /// is formatted when Format HEXML is checked, the blue wait color set by Send is removed,
        /// and the time is shown, e.g. "153 ms".
        /// </summary>
        public void UpdateResponseText(string message)
        {
            stopwatch.Stop();
            if (ResponseZZserver.InvokeRequired)
            {
                StringArgReturningVoidDelegate d = UpdateResponseText;
                Invoke(d, new object[] { message });
            }
            else
            {
                if (formatHEXMLToolStripMenuItem.Checked)
                {
                    message = FormatHexml(message);
                }
                ResponseZZserver.BackColor = Color.Empty;
                ResponseZZserver.Text = message;
                labelTimeElapsed.Text = stopwatch.ElapsedMilliseconds.ToString() + " ms";
                // Only a reply that mentions KPC00050 touches the stored value. When it cannot be
                // read as exactly one field, GetKPC0050Response returns empty, and that empty
                // string replaces the earlier value.
                if (message.Contains("KPC00050"))
                {
                    _KPC0050 = GetKPC0050Response(message, "KPC00050");
                }
            }
        }

        public string GetKPC0050Response(string response, string attributeValue)
        {
            string value = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources named in the document are not fetched while
                // parsing.
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList nodesWithId = doc.SelectNodes("//R/F[@I='" + attributeValue + "']");
                if (nodesWithId.Count == 1)
                {
                    value = nodesWithId.Item(0).InnerText;

                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("CSOA : {0}", ex.Message);
            }
            return value;
        }

        /// <summary>
        /// Re-indents a HEXML string two spaces per level through an in-memory UTF-8 writer, e.g.
        /// &lt;Q&gt;&lt;F I="A"&gt;1&lt;/F&gt;&lt;/Q&gt; comes back as the Q line, an indented F
        /// line and the closing Q line. Text that does not parse, such as a half-typed request or
        /// an empty box, is returned unchanged, which is what RequestChanged relies on when it
        /// compares input and output.
        /// </summary>
        public string FormatHexml(string hexml)
        {
            string xml = "";
            MemoryStream mStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(mStream, Encoding.UTF8);
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.LoadXml(hexml);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.Indentation = 2;
                document.WriteContentTo(writer);
                writer.Flush();
                mStream.Flush();
                // Rewinds the stream after flushing, so the reader starts at the first byte
                // written rather than at the end.
                mStream.Position = 0;
                StreamReader sReader = new StreamReader(mStream);
                string formattedXml = sReader.ReadToEnd();
                xml = formattedXml;
                mStream.Close();
                writer.Close();
            }
            catch (XmlException)
            {
                // Only XML parse errors are caught here; other exceptions reach the caller after
                // the finally block runs.
                return hexml;
            }
            finally
            {
                mStream = null;
                writer = null;
            }
            return xml;
        }
        private void splitContainer_Moved(object sender, SplitterEventArgs e)
        {
            // Integer percentage of the container width, e.g. SplitX 300 on a width of 600 gives
            // 50, and 299 on 600 gives 49 because the division truncates.
            Split = (e.SplitX * 100) / splitContainer.Width;

        }

        /// <summary>
        /// Saves "X,Y,Width,Height,Split" under section CSOA, key FormTest, e.g.
        /// "100,50,800,600,40", the format RePositionScreen reads. A minimized window is not saved,
        /// so its minimized bounds never replace the last normal ones.
        /// </summary>
        private void WriteSizeToConfiguration()
        {
            if (WindowState == FormWindowState.Minimized)
                return;
            Screen s = Screen.FromControl(this);
            string value = string.Format("{0},{1},{2},{3},{4}", Location.X, Location.Y, Width, Height, Split);
            viewCSOA.Write3appsValue("CSOA", "FormTest", value);
        }

        /// <summary>
        /// Restores what WriteSizeToConfiguration saved. A value without exactly five
        /// comma-separated fields is ignored, and any parse or other exception is swallowed,
        /// leaving the layout defaults. Each failed check returns early, so every later step is
        /// skipped as well.
        /// </summary>
        private void RePositionScreen()
        {
            string posSizeValue = viewCSOA.Read3appsValue("CSOA", "FormTest", "");
            try
            {
                if (!string.IsNullOrWhiteSpace(posSizeValue))
                {
                    string[] sa = posSizeValue.Split(',');
                    if (sa.Length == 5)
                    {
                        Rectangle valueRect = new Rectangle(int.Parse(sa[0]), int.Parse(sa[1]),
                            int.Parse(sa[2]), int.Parse(sa[3]));
                        Screen s = Screen.FromControl(this);
                        int width = s.WorkingArea.Width;
                        int height = s.WorkingArea.Height;

                        // A saved size larger than the current screen's working area is dropped,
                        // and the default size and position stay.
                        if ((valueRect.Width > width) || (valueRect.Height > height))
                            return;
                        Size = new Size(valueRect.Width, valueRect.Height);
                        // Size is applied first; position and splitter only when the whole
                        // rectangle lies inside the working area measured from 0,0. With
                        // "100,50,800,600,40" on a 1920 by 1040 area, the size becomes 800x600 and
                        // the location 100,50.
                        if ((valueRect.X < 0) || (valueRect.Y < 0) || (valueRect.X + valueRect.Width > width) ||
                            (valueRect.Y + valueRect.Height > height)) return;
                        Location = new Point(valueRect.X, valueRect.Y);
                        // The saved percentage is mapped back onto the current width, e.g. 40 on a
                        // container 784 wide gives 784*40/100 = 313 after truncation.
                        splitContainer.SplitterDistance = (splitContainer.Width * int.Parse(sa[4])) / 100;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Send is usable only while the request box holds text; this runs at construction and on
        /// every request edit.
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
        /// Runs on every change to the request box, including changes made by code. It clears the
        /// shown reply and time, since they no longer match the request.
        /// </summary>
        private void RequestChanged(object sender, EventArgs e)
        {
            IsSendButtonEnabled();
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            // With formatting on, the box is rewritten only when formatting changes the text.
            // Setting Text raises this handler again, and the recursion ends once formatting gives
            // back the same text. The caret keeps its index, capped at the new length, though the
            // content around that index may differ.
            if (formatHEXMLToolStripMenuItem.Checked)
            {
                string formatted = FormatHexml(RequestZZserver.Text);
                if (formatted != RequestZZserver.Text)
                {
                    int caret = RequestZZserver.SelectionStart;
                    RequestZZserver.Text = formatted;
                    RequestZZserver.SelectionStart = Math.Min(caret, formatted.Length);
                }
            }
        }

        /// <summary>
        /// Starts a send, or cancels a repeat run: when more than one repeat is set and the button
        /// reads Cancel, a click only sets TaskCancelled. Otherwise the reply box turns blue until
        /// UpdateResponseText clears it and a new stopwatch starts. viewCSOA.Send then runs on a
        /// thread-pool task, with the request text copied first, because WinForms controls must not
        /// be read from another thread.
        /// </summary>
        private void buttonClick_Send(object sender, EventArgs e)
        {
            if (viewCSOA.TimesToRepeat > 1)//if the number of times to repeat is larger then one begin repeating
            {
                if (Send.Text == "Cancel")
                {
                    viewCSOA.TaskCancelled = true;
                    return;
                }
            }
            ResponseZZserver.BackColor = Color.FromArgb(18, 195, 244);
            ResponseZZserver.Text = string.Empty;
            stopwatch = new Stopwatch();
            stopwatch.Start();
            string request = RequestZZserver.Text;
            var t = new Task(() => viewCSOA.Send(request, updateCallBack));
            t.Start();
            // Clears any earlier session message from the label.
            sessionStatus.Text = "";
            // The box is formatted after the send has started; the request sent is the text copied
            // before formatting.
            if (formatHEXMLToolStripMenuItem.Checked)
            {
                RequestZZserver.Text = FormatHexml(RequestZZserver.Text);
            }

        }

        /// <summary>
        /// Emptying the request box raises RequestChanged, which also disables Send.
        /// </summary>
        private void buttonClick_Clear(object sender, EventArgs e)
        {
            RequestZZserver.Text = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
        }

        /// <summary>
        /// Saved bounds are applied on load; form_Closed writes them back when the window closes.
        /// </summary>
        private void form_Load(object sender, EventArgs e)
        {
            RePositionScreen();
        }

        private void form_Closed(object sender, FormClosedEventArgs e)
        {
            WriteSizeToConfiguration();
        }

        private void form_Resize(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds an ItemReadDetail request from four prompts. Each field is added only when its
        /// value is not blank after trimming, but the value is sent untrimmed. If the prompt does
        /// not return four values, msg stays empty and the request box is cleared. When large block
        /// testing is on, the view enlarges the request and the indicator label shows the block
        /// settings.
        /// </summary>
        private void daltevikItemReadDetailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
            string[] parameters;
            string msg = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog?" });
            if (parameters.Length == 4)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"" + LICENSEKEY + "ItemReadDetail\">");
                if (!string.IsNullOrEmpty(parameters[0].Trim())) builder.Append("<F I=\"INRD0005\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1].Trim())) builder.Append("<F I=\"INRD0006\">" + parameters[1] + "</F>");
                if (!string.IsNullOrEmpty(parameters[2].Trim())) builder.Append("<F I=\"INRD0001\">" + parameters[2] + "</F>");
                if (!string.IsNullOrEmpty(parameters[3].Trim())) builder.Append("<F I=\"INRD0004\">" + parameters[3] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    msg = viewCSOA.CreateLargeBlock(msg);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }
            }
            RequestZZserver.Text = msg;
        }

        /// <summary>
        /// Builds a CartPriceInquiry request. Item, store and quantity go into KPCP0101, each
        /// preceded by ^, and affiliate and catalog are appended only as needed. For example, "I1",
        /// "S2", "3" with both last values empty gives ^I1^S2^3, and adding affiliate "A" gives
        /// ^I1^S2^3^A. Catalog "Y" with no affiliate gives ^I1^S2^3^^Y; the empty slot keeps
        /// catalog in the sixth position. The field is left out only when all five of those values
        /// are empty.
        /// </summary>
        private void kPosDaltevikPriceInquiryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
            string[] parameters;
            string msg = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Customer", "Item", "Store", "Quantity", "Partner/Affiliate", "Check Catalog?" });
            if (parameters.Length == 6)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"KPos" + LICENSEKEY + "CartPriceInquiry\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"KPCP0001\">" + parameters[0] + "</F>");
                if (string.IsNullOrEmpty(parameters[4]) && string.IsNullOrEmpty(parameters[5]))
                {
                    if (!string.IsNullOrEmpty(parameters[1]) || !string.IsNullOrEmpty(parameters[2]) || !string.IsNullOrEmpty(parameters[3]))
                        builder.Append("<F I=\"KPCP0101\">^" + parameters[1] + "^" + parameters[2] + "^" + parameters[3] + "</F>");
                }
                else if (string.IsNullOrEmpty(parameters[5]))
                {
                    builder.Append("<F I=\"KPCP0101\">^" + parameters[1] + "^" + parameters[2] + "^" + parameters[3] + "^" +
                        parameters[4] + "</F>");
                }
                else
                {
                    builder.Append("<F I=\"KPCP0101\">^" + parameters[1] + "^" + parameters[2] + "^" + parameters[3] + "^" +
                        parameters[4] + "^" + parameters[5] + "</F>");
                }

                builder.Append("</Q>");
                msg = builder.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    msg = viewCSOA.CreateLargeBlock(msg);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }
            }
            RequestZZserver.Text = msg;
        }

        /// <summary>
        /// Builds a BeginSubtotal request from customer and store, always adding the fixed KPC10005
        /// text and KPC50502 set to Y.
        /// </summary>
        private void kPosDaltevikBeginSubtotalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
            string[] parameters;
            string msg = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Customer", "Store", });
            if (parameters.Length == 2)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"KPos" + LICENSEKEY + "BeginSubtotal\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"KPC10001\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1])) builder.Append("<F I=\"KPC10003\">" + parameters[1] + "</F>");
                builder.Append("<F I=\"KPC10005\">CSOA Diagnostic Test</F>");
                builder.Append("<F I=\"KPC50502\">Y</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    msg = viewCSOA.CreateLargeBlock(msg);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }
            }
            RequestZZserver.Text = msg;
        }



        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds a CartItem request. KPC00050 is always included and carries the value saved from
        /// an earlier reply, or is an empty element when none has been seen.
        /// </summary>
        private void kPosDaltevikItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
            string[] parameters;
            string msg = string.Empty;
            parameters = FormInput.GetInput(new[] { "Item", "Store", "Quanity", "Partner/Affiliate", "Check Catalog?" });
            if (parameters.Length == 5)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"KPos" + LICENSEKEY + "CartItem\">");
                builder.Append("<F I=\"KPC00050\">" + _KPC0050 + "</F>");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"KPC20101\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1])) builder.Append("<F I=\"KPC20103\">" + parameters[1] + "</F>");
                if (!string.IsNullOrEmpty(parameters[2])) builder.Append("<F I=\"KPC20104\">" + parameters[2] + "</F>");
                if (!string.IsNullOrEmpty(parameters[3])) builder.Append("<F I=\"KPC20125\">" + parameters[3] + "</F>");
                if (!string.IsNullOrEmpty(parameters[4])) builder.Append("<F I=\"KPC20126\">" + parameters[4] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    msg = viewCSOA.CreateLargeBlock(msg);
                    labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
                }
            }
            RequestZZserver.Text = msg;
        }

        /// <summary>
        /// Builds a TotalSubtotal request without a prompt; its only field is the saved KPC00050
        /// value.
        /// </summary>
        private void kPosDaltevikTotalSubtotalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string msg = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
            msg = "<?xml version=\"1.0\"?>" +
                        "<Q I=\"KPos" + LICENSEKEY + "TotalSubtotal\">" +
                        "<F I=\"KPC00050\">" + _KPC0050 + "</F>" +
                        "</Q>";
            if (largeBlockTestingToolStripMenuItem.Checked)
            {
                msg = viewCSOA.CreateLargeBlock(msg);
                labelLargeBlockIndicator.Text = labelLargeboxtextIndicator;
            }
            RequestZZserver.Text = msg;

        }

        /// <summary>
        /// Builds a CustomerRead request from customer, job and store. Unlike the builders above,
        /// it leaves the large block indicator label as it was.
        /// </summary>
        private void daltevikCustomerReadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] parameters;
            string msg = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Customer Number", "Job Number", "Store" });
            if (parameters.Length == 3)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"" + LICENSEKEY + "CustomerRead\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"CR000001\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1])) builder.Append("<F I=\"CR000002\">" + parameters[1] + "</F>");
                if (!string.IsNullOrEmpty(parameters[2])) builder.Append("<F I=\"CRREA001\">" + parameters[2] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    msg = viewCSOA.CreateLargeBlock(msg);
                }
            }
            RequestZZserver.Text = msg;
        }

        /// <summary>
        /// Uses the same field codes as ItemReadDetail, but without trimming, so a value of only
        /// spaces is still sent.
        /// </summary>
        private void daltevikItemReadHistoryAndPromotionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] parameters;
            string msg = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog" });
            if (parameters.Length == 4)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"" + LICENSEKEY + "ItemReadHistoryAndPromotion\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"INRD0005\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1])) builder.Append("<F I=\"INRD0006\">" + parameters[1] + "</F>");
                if (!string.IsNullOrEmpty(parameters[2])) builder.Append("<F I=\"INRD0001\">" + parameters[2] + "</F>");
                if (!string.IsNullOrEmpty(parameters[3])) builder.Append("<F I=\"INRD0004\">" + parameters[3] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    msg = viewCSOA.CreateLargeBlock(msg);
                }
            }
            RequestZZserver.Text = msg;
        }

        private void viewLogFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            viewCSOA.OpenLogFile();
        }

        private void exploreLogDirectoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            viewCSOA.OpenExplorer();
        }

        /// <summary>
        /// Sets large block testing from two prompts. A size that is not a positive number,
        /// including a non-number, which parses to 0, turns testing off; any other size turns it
        /// on. An answer starting with e or E adds fields at the end, anything else at the
        /// beginning. The indicator records both, e.g. 5000 and "end" give "Large Block 5,000E",
        /// with the current culture's group separator. If the prompt does not return two values,
        /// nothing changes.
        /// </summary>
        private void largeBlockTestingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] parameters = FormInput.GetInput(new string[] { "Minimum Block Size", "Add fields at the end, or the beginning?" });
            if (parameters.Length == 2)
            {
                int minimumBlockSize = 0;
                int.TryParse(parameters[0], out minimumBlockSize);
                viewCSOA.MinimmBlockSize = minimumBlockSize;
                if (viewCSOA.MinimmBlockSize <= 0)
                {
                    largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
                }
                else
                {
                    largeBlockTestingToolStripMenuItem.CheckState = CheckState.Checked;
                }
                if (parameters[1].ToLower().StartsWith("e"))//if it start with an e
                {
                    viewCSOA.ToAddBlocksAtEnd = true;
                    labelLargeboxtextIndicator = "Large Block " + string.Format("{0:n0}", minimumBlockSize) + "E";
                }

                else
                {
                    viewCSOA.ToAddBlocksAtEnd = false;
                    labelLargeboxtextIndicator = "Large Block " + string.Format("{0:n0}", minimumBlockSize) + "B";
                }

            }
        }

        /// <summary>
        /// Shows the view's reply in the session label unless it is exactly "Disconnect initiated".
        /// </summary>
        private void closeCSOAConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string response = viewCSOA.closeExistingCSOASession();
            if (response != "Disconnect initiated")
            {
                updateSessionLabel(response);
            }
        }

        public void updateSessionLabel(string response)
        {
            sessionStatus.Text = response;
        }

        /// <summary>
        /// Builds a CustomerPrivateLabelCardsGet request from customer and job numbers, each added
        /// only when not empty.
        /// </summary>
        private void daltevikCustomerPrivateLableCardsGetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] parameters;
            string msg = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            labelLargeBlockIndicator.Text = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Customer Number", "Job Number" });
            if (parameters.Length == 2)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"" + LICENSEKEY + "CustomerPrivateLabelCardsGet\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"CRPLC001\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1])) builder.Append("<F I=\"CRPLC002\">" + parameters[1] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                if (largeBlockTestingToolStripMenuItem.Checked)
                {
                    msg = viewCSOA.CreateLargeBlock(msg);
                }
            }
            RequestZZserver.Text = msg;
        }

        /// <summary>
        /// Repeat variant of ItemReadDetail. Large block testing is switched off and the block size
        /// reset to 0, the request is built as in the Service menu, the repeat count and delay are
        /// asked for, and buttonClick_Send is called at once. If the button reads Cancel and the
        /// new count is above one, that call cancels the running repeat instead of sending.
        /// </summary>
        private void daltevikItemReadDetailToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            string[] parameters;
            string msg = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog?" });
            if (parameters.Length == 4)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"" + LICENSEKEY + "ItemReadDetail\">");
                if (!string.IsNullOrEmpty(parameters[0].Trim())) builder.Append("<F I=\"INRD0005\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1].Trim())) builder.Append("<F I=\"INRD0006\">" + parameters[1] + "</F>");
                if (!string.IsNullOrEmpty(parameters[2].Trim())) builder.Append("<F I=\"INRD0001\">" + parameters[2] + "</F>");
                if (!string.IsNullOrEmpty(parameters[3].Trim())) builder.Append("<F I=\"INRD0004\">" + parameters[3] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                ShowRepeatDialogBox();
            }
            RequestZZserver.Text = msg;
            buttonClick_Send(sender, e);
        }

        /// <summary>
        /// Repeat variant of CartPriceInquiry; KPCP0101 follows the same rules as the Service menu
        /// version.
        /// </summary>
        private void kPosDaltevikPriceInquiryToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            string[] parameters;
            string msg = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Customer", "Item", "Store", "Quantity", "Partner/Affiliate", "Check Catalog?" });
            if (parameters.Length == 6)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"KPos" + LICENSEKEY + "CartPriceInquiry\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"KPCP0001\">" + parameters[0] + "</F>");
                if (string.IsNullOrEmpty(parameters[4]) && string.IsNullOrEmpty(parameters[5]))
                {
                    if (!string.IsNullOrEmpty(parameters[1]) || !string.IsNullOrEmpty(parameters[2]) || !string.IsNullOrEmpty(parameters[3]))
                        builder.Append("<F I=\"KPCP0101\">^" + parameters[1] + "^" + parameters[2] + "^" + parameters[3] + "</F>");
                }
                else if (string.IsNullOrEmpty(parameters[5]))
                {
                    builder.Append("<F I=\"KPCP0101\">^" + parameters[1] + "^" + parameters[2] + "^" + parameters[3] + "^" + parameters[4] + "</F>");
                }
                else
                {
                    builder.Append("<F I=\"KPCP0101\">^" + parameters[1] + "^" + parameters[2] + "^" + parameters[3] + "^" + parameters[4] + "^" + parameters[5] + "</F>");
                }

                builder.Append("</Q>");
                msg = builder.ToString();
                ShowRepeatDialogBox();
            }
            RequestZZserver.Text = msg;
            buttonClick_Send(sender, e);
        }

        /// <summary>
        /// Repeat variant of CustomerPrivateLabelCardsGet, with large block testing switched off
        /// before the request is built and sent.
        /// </summary>
        private void daltevikCustomerPrivateLableCardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;
            string[] parameters;
            string msg = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Customer Number", "Job Number" });
            if (parameters.Length == 2)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"" + LICENSEKEY + "CustomerPrivateLabelCardsGet\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"CRPLC001\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1])) builder.Append("<F I=\"CRPLC002\">" + parameters[1] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                ShowRepeatDialogBox();

            }
            RequestZZserver.Text = msg;
            buttonClick_Send(sender, e);
        }
        /// <summary>
        /// Asks for the amount of times and time inbetween the request
        /// </summary>
        private void ShowRepeatDialogBox()
        {
            // If the prompt does not return two values, the view keeps its previous repeat
            // settings.
            string[] numbers = FormInput.GetInput(new string[] { "Times to Repeat", "Seconds between Repeats" });
            if (numbers.Length == 2)
            {
                int times = 1;
                // A value that does not parse sets 0, because TryParse overwrites the starting
                // value on failure. Only a count above one lets Send act as Cancel.
                int.TryParse(numbers[0], out times);
                viewCSOA.TimesToRepeat = times;
                int seconds = 1;
                int.TryParse(numbers[1], out seconds);
                viewCSOA.SecondsToRepeat = seconds;
            }
        }

        /// <summary>
        /// Repeat variant of ItemReadHistoryAndPromotion, with large block testing switched off
        /// first.
        /// </summary>
        private void daltevikItemReadHistoryAndPromotionToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            largeBlockTestingToolStripMenuItem.CheckState = CheckState.Unchecked;
            labelLargeBlockIndicator.Text = string.Empty;
            viewCSOA.MinimmBlockSize = 0;
            string[] parameters;
            string msg = string.Empty;
            ResponseZZserver.Text = string.Empty;
            labelTimeElapsed.Text = string.Empty;
            parameters = FormInput.GetInput(new string[] { "Item", "Store", "Partner/Affiliate", "Check Catalog" });
            if (parameters.Length == 4)
            {
                var builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\"?>");
                builder.Append("<Q I=\"" + LICENSEKEY + "ItemReadHistoryAndPromotion\">");
                if (!string.IsNullOrEmpty(parameters[0])) builder.Append("<F I=\"INRD0005\">" + parameters[0] + "</F>");
                if (!string.IsNullOrEmpty(parameters[1])) builder.Append("<F I=\"INRD0006\">" + parameters[1] + "</F>");
                if (!string.IsNullOrEmpty(parameters[2])) builder.Append("<F I=\"INRD0001\">" + parameters[2] + "</F>");
                if (!string.IsNullOrEmpty(parameters[3])) builder.Append("<F I=\"INRD0004\">" + parameters[3] + "</F>");
                builder.Append("</Q>");
                msg = builder.ToString();
                ShowRepeatDialogBox();
            }
            RequestZZserver.Text = msg;
            buttonClick_Send(sender, e);
        }

        /// <summary>
        /// Lets UpdateResponseText pass itself to Invoke when it is called off the UI thread.
        /// </summary>
        private delegate void StringArgReturningVoidDelegate(string text);

        /// <summary>
        /// InitializeComponent never assigns this field, so it stays null and Dispose goes straight
        /// to the base form's disposal.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the window. A fixed horizontal outer split holds the menu strip in a 25-pixel
        /// top panel and the request/response split below it. Both panels of that inner split are
        /// at least 296 pixels wide. Menu items are wired to the handlers above, and the request
        /// box accepts at most 40000 characters.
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
            this.splitContainer1.Panel1.Controls.Add(this.menuStrip1);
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
            this.daltevikItemReadDetailToolStripMenuItem.Text = LICENSEKEY + "ItemReadDetail";
            this.daltevikItemReadDetailToolStripMenuItem.Click += new System.EventHandler(this.daltevikItemReadDetailToolStripMenuItem_Click);
            // 
            // kPosDaltevikPriceInquiryToolStripMenuItem
            // 
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Name = "kPosDaltevikPriceInquiryToolStripMenuItem";
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Text = "KPos" + LICENSEKEY + "CartPriceInquiry";
            this.kPosDaltevikPriceInquiryToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikPriceInquiryToolStripMenuItem_Click);
            // 
            // kPosDaltevikBeginSubtotalToolStripMenuItem
            // 
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Name = "kPosDaltevikBeginSubtotalToolStripMenuItem";
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Text = "KPos" + LICENSEKEY + "BeginSubtotal";
            this.kPosDaltevikBeginSubtotalToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikBeginSubtotalToolStripMenuItem_Click);
            // 
            // kPosDaltevikItemToolStripMenuItem
            // 
            this.kPosDaltevikItemToolStripMenuItem.Name = "kPosDaltevikItemToolStripMenuItem";
            this.kPosDaltevikItemToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikItemToolStripMenuItem.Text = "KPos" + LICENSEKEY + "CartItem";
            this.kPosDaltevikItemToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikItemToolStripMenuItem_Click);
            // 
            // kPosDaltevikTotalSubtotalToolStripMenuItem
            // 
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Name = "kPosDaltevikTotalSubtotalToolStripMenuItem";
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Text = "KPos" + LICENSEKEY + "TotalSubtotal";
            this.kPosDaltevikTotalSubtotalToolStripMenuItem.Click += new System.EventHandler(this.kPosDaltevikTotalSubtotalToolStripMenuItem_Click);
            // 
            // daltevikCustomerPrivateLableCardsGetToolStripMenuItem
            // 
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Name = "daltevikCustomerPrivateLableCardsGetToolStripMenuItem";
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Text = LICENSEKEY + "CustomerPrivateLabelCardsGet";
            this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem.Click += new System.EventHandler(this.daltevikCustomerPrivateLableCardsGetToolStripMenuItem_Click);
            // 
            // daltevikCustomerReadToolStripMenuItem
            // 
            this.daltevikCustomerReadToolStripMenuItem.Name = "daltevikCustomerReadToolStripMenuItem";
            this.daltevikCustomerReadToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikCustomerReadToolStripMenuItem.Text = LICENSEKEY + "CustomerRead";
            this.daltevikCustomerReadToolStripMenuItem.Click += new System.EventHandler(this.daltevikCustomerReadToolStripMenuItem_Click);
            // 
            // daltevikItemReadHistoryAndPromotionToolStripMenuItem
            // 
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem.Name = "daltevikItemReadHistoryAndPromotionToolStripMenuItem";
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem.Text = LICENSEKEY + "ItemReadHistoryAndPromotion";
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
            this.daltevikItemReadDetailToolStripMenuItem1.Text = LICENSEKEY + "ItemReadDetail";
            this.daltevikItemReadDetailToolStripMenuItem1.Click += new System.EventHandler(this.daltevikItemReadDetailToolStripMenuItem1_Click);
            // 
            // kPosDaltevikPriceInquiryToolStripMenuItem1
            // 
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Name = "kPosDaltevikPriceInquiryToolStripMenuItem1";
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Size = new System.Drawing.Size(270, 22);
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Text = "KPos" + LICENSEKEY + "PriceInquiry";
            this.kPosDaltevikPriceInquiryToolStripMenuItem1.Click += new System.EventHandler(this.kPosDaltevikPriceInquiryToolStripMenuItem1_Click);
            // 
            // daltevikCustomerPrivateLableCardToolStripMenuItem
            // 
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Name = "daltevikCustomerPrivateLableCardToolStripMenuItem";
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Size = new System.Drawing.Size(270, 22);
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Text = LICENSEKEY + "CustomerPrivateLabelCardsGet";
            this.daltevikCustomerPrivateLableCardToolStripMenuItem.Click += new System.EventHandler(this.daltevikCustomerPrivateLableCardToolStripMenuItem_Click);
            // 
            // daltevikItemReadHistoryAndPromotionToolStripMenuItem1
            // 
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1.Name = "daltevikItemReadHistoryAndPromotionToolStripMenuItem1";
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1.Size = new System.Drawing.Size(270, 22);
            this.daltevikItemReadHistoryAndPromotionToolStripMenuItem1.Text = LICENSEKEY + "ItemReadHistoryAndPromotion";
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
            this.splitContainer.Panel1.Controls.Add(this.labelLargeBlockIndicator);
            this.splitContainer.Panel1.Controls.Add(this.Send);
            this.splitContainer.Panel1.Controls.Add(this.label2);
            this.splitContainer.Panel1.Controls.Add(this.RequestZZserver);
            this.splitContainer.Panel1MinSize = 296;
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
        /// Controls created by InitializeComponent: RequestZZserver is the editable request box and
        /// ResponseZZserver the read-only reply box.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.TextBox RequestZZserver;
        private System.Windows.Forms.TextBox ResponseZZserver;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button Send;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label sessionStatus;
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
        private System.Windows.Forms.ToolStripMenuItem formatHEXMLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewLogFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exploreLogDirectoryToolStripMenuItem;
        private System.Windows.Forms.Label labelTimeElapsed;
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
    }
}
