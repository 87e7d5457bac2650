/*
 * Tests the CSOA tool: ViewCSOA.Send against a fake relay listening on loopback at the configured
 * CSOA port, FormCSOA's service menus, its saved window placement and its request formatting, and
 * the padding done by CreateLargeBlock. The relay thread rebuilds each framed request from its
 * frames, records it in a shared StringBuilder under a lock, and answers in two frames that are
 * sometimes split across several sends. Each test that uses the relay starts a TcpListener, hands
 * it to the relay, and in finally joins the relay and stops the listener, so the port is free for
 * the next test. Sends run on background threads joined with a timeout, so a send that hangs fails
 * the test instead of blocking it. The menu tests fill in the input dialogs that the menus open by
 * using a WinForms timer.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DalteVik.Helper;
using DalteVik.SharedCSOA;
using Xunit;

namespace BackEnd.Tests
{
    public class CsoaToolTests
    {
        // The relay's answer to a request: long enough for two R-frames, of 4000 characters and the rest.
        static string Answer(int requestLength)
        {
            // The 4000 'p' characters make the answer longer than one 4000-character frame body,
            // so it has to be split. The element's text is the request length the relay counted,
            // which lets each sender check that it got the answer to its own request.
            return "<R I=\"Y\" P=\"" + new string('p', 4000) + "\">" + requestLength + "</R>";
        }

        // A relay on the CSOA port that joins the Q-frames of each request and answers it in two R-frames:
        // to one request the first frame comes in two pieces, to the next both frames come at once.
        static Thread Relay(TcpListener listener, int requests, StringBuilder received)
        {
            Thread relay = new Thread(() =>
            {
                // Accepts one connection per expected request, in turn, and serves each one
                // completely before accepting the next.
                for (int r = 0; r < requests; r++)
                    using (Socket socket = listener.AcceptSocket())
                    {
                        StringBuilder request = new StringBuilder();
                        // Room for a five-character header plus a 4000-character body, the largest
                        // frame read here.
                        byte[] buffer = new byte[4005];
                        while (true)
                        {
                            // Each frame read starts by asking for the header alone. The length
                            // grows to 4005 once the header shows the frame is not the last one.
                            int read = 0, length = 5;
                            while (read < length)
                            {
                                // Receive may return fewer bytes than asked for, so the reading
                                // loops. Until the header is whole, no more than five bytes are
                                // asked for, so a header that arrives together with the next frame
                                // is not read past.
                                read += socket.Receive(buffer, read, (read < 5 ? 5 : length) - read, SocketFlags.None);
                                // Characters 1-2 of the header are compared with characters 3-4:
                                // equal means the frame's number matches the total, so it is the
                                // last frame. A header ending 0102 gets a full 4000-character body
                                // read; one ending 0202 does not.
                                if (read == 5) length = 5 + (buffer[1] == buffer[3] && buffer[2] == buffer[4] ? 0 : 4000);
                                // The last frame's body length is unknown, so it gets a single
                                // receive with a 500 ms timeout and then the loop stops. A timeout
                                // is swallowed, which leaves the body empty.
                                if (read == 5 && length == 5) { socket.ReceiveTimeout = 500; try { read += socket.Receive(buffer, 5, 4000, SocketFlags.None); } catch (SocketException) { } break; }
                            }
                            string frame = Encoding.ASCII.GetString(buffer, 0, read);
                            request.Append(frame.Substring(5));
                            // Stops once the last frame has been read; frames before it only add
                            // their bodies to the request.
                            if (frame.Substring(1, 2) == frame.Substring(3, 2)) break;
                        }
                        // Each rebuilt request is appended under the lock on received, one line
                        // per request.
                        lock (received) received.AppendLine(request.ToString());
                        string answer = Answer(request.Length);
                        // Splits the answer into two frames using the same header scheme the relay
                        // reads: R0102 carries the first 4000 characters and R0202 carries the
                        // rest.
                        string frames = "R0102" + answer.Substring(0, 4000) + "R0202" + answer.Substring(4000);
                        // On even-numbered requests the bytes go out in three pieces, 200 ms
                        // apart. The first 2000 characters cut the first frame's body in half, the
                        // next 2005 finish that frame, and the last piece is the whole second
                        // frame. The sender therefore has to join the pieces and find the frame
                        // edges itself.
                        if (r % 2 == 0)
                        {
                            socket.Send(Encoding.ASCII.GetBytes(frames.Substring(0, 2000)));
                            Thread.Sleep(200);
                            socket.Send(Encoding.ASCII.GetBytes(frames.Substring(2000, 2005)));
                            Thread.Sleep(200);
                            socket.Send(Encoding.ASCII.GetBytes(frames.Substring(4005)));
                        }
                        else
                            socket.Send(Encoding.ASCII.GetBytes(frames));
                        // Keeps the connection open for 200 ms after the answer before the socket
                        // is disposed.
                        Thread.Sleep(200);
                    }
            });
            relay.Start();
            return relay;
        }

        // A send as the tool makes it, on a thread of its own, so that one that never ends fails the test.
        static Thread Sending(string request, Action<string> answer)
        {
            // IsBackground keeps a send that never returns from holding the test process open.
            Thread send = new Thread(() => new ViewCSOA().Send(request, answer)) { IsBackground = true };
            send.Start();
            return send;
        }

        [Fact]
        public void SendFramesTheRequestAndEachSendWaitsForItsOwnAnswer()
        {
            Assert.NotNull(Settings.WindowsFolder);
            // The listener uses the port that EagleConfiguration gives for the CSOA host, which is
            // where ViewCSOA.Send connects.
            int port = new EagleConfiguration().GetCSOAHostPort();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            StringBuilder received = new StringBuilder();
            Thread relay = Relay(listener, 2, received);
            try
            {
                // The request is 3 + 4500 + 4 = 4507 characters, more than one frame body, so the
                // send must split it. The relay's answer then carries 4507.
                string request = "<Q>" + new string('x', 4500) + "</Q>";
                string first = null, second = null;
                // The sends run one after the other: the first gets the answer sent in pieces, the
                // second the one sent all at once.
                Assert.True(Sending(request, answer => first = answer).Join(20000), "the send did not end");
                Assert.True(Sending("<Q>short</Q>", answer => second = answer).Join(20000), "the send did not end");
                Assert.Equal(Answer(request.Length), first);
                Assert.Equal(Answer(12), second);
                // The frame bodies joined by the relay must match the original request exactly.
                Assert.Contains(request, received.ToString());
            }
            finally
            {
                relay.Join(5000);
                listener.Stop();
            }
        }

        [Fact]
        public void TwoSendsAtOnceEachGetTheirOwnAnswer()
        {
            Assert.NotNull(Settings.WindowsFolder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, new EagleConfiguration().GetCSOAHostPort());
            listener.Start();
            Thread relay = Relay(listener, 2, new StringBuilder());
            try
            {
                string first = null, second = null;
                // Both sends start together. Each answer carries its own request length, 11 and
                // 15, so an answer delivered to the wrong sender fails the test.
                Thread a = Sending("<Q>aaaa</Q>", answer => first = answer), b = Sending("<Q>bbbbbbbb</Q>", answer => second = answer);
                Assert.True(a.Join(20000) && b.Join(20000), "a send did not end");
                Assert.Equal(Answer(11), first);
                Assert.Equal(Answer(15), second);
            }
            finally
            {
                relay.Join(5000);
                listener.Stop();
            }
        }

        [Fact]
        public void SendEndsWithAnErrorWhenTheRelayClosesBeforeTheAnswerIsWhole()
        {
            Assert.NotNull(Settings.WindowsFolder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, new EagleConfiguration().GetCSOAHostPort());
            listener.Start();
            // The relay reads each request and closes: the first time at once, then after a frame that is not the last.
            Thread relay = new Thread(() =>
            {
                for (int r = 0; r < 2; r++)
                    using (Socket socket = listener.AcceptSocket())
                    {
                        // A single receive takes whatever part of the request has arrived, without
                        // parsing any frames.
                        socket.Receive(new byte[4005]);
                        // On the second connection, one frame that is not the last (01 of 02) is
                        // sent before the socket closes, so the answer is left incomplete.
                        if (r == 1) socket.Send(Encoding.ASCII.GetBytes("R0102" + new string('p', 4000)));
                        Thread.Sleep(200);
                    }
            });
            relay.Start();
            try
            {
                for (int r = 0; r < 2; r++)
                {
                    string answer = null;
                    Assert.True(Sending("<Q/>", a => answer = a).Join(20000), "the send did not end");
                    // Both early closes must end the send and report this message through the
                    // callback.
                    Assert.Contains("connection ended before the answer was complete", answer);
                }
            }
            finally
            {
                relay.Join(5000);
                listener.Stop();
            }
        }

        [Fact]
        public void SendWithNothingListeningReportsTheFailure()
        {
            Assert.NotNull(Settings.WindowsFolder);
            string answer = null;
            // No listener is started here, so the connection is refused. The failure reaches the
            // callback as text that contains ConnectionRefused.
            new ViewCSOA().Send("<Q/>", a => answer = a);
            Assert.Contains("ConnectionRefused", answer);
            answer = null;
            // The CSOATest service must report a refused connection in the same way.
            using (DalteVik.CSOATest.CSOAService service = new DalteVik.CSOATest.CSOAService())
                service.send("<Q/>", a => answer = a);
            Assert.Contains("ConnectionRefused", answer);
            // The log file's name uses today's date in yyyyMMdd form and sits under the CSOATest
            // helper's product data path.
            string log = Path.Combine(DalteVik.CSOATest.CSOAHelper.GetProductDataPath(), "csoa_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("CSOA Exception", File.ReadAllText(log));
        }

        [Fact]
        public void WindowSizeAndPlaceAreKeptAcrossRuns()
        {
            Assert.NotNull(Settings.WindowsFolder);
            // Clearing the stored value makes the first form start with no saved placement.
            new EagleConfiguration().Write3appsValue("CSOA", "FormTest", "");
            FormCSOA first = new FormCSOA();
            first.Show();
            first.Location = new System.Drawing.Point(40, 30);
            first.Size = new System.Drawing.Size(700, 500);
            // Closing the form stores x, y, width and height, followed by further fields; only the
            // first four are checked.
            first.Close();
            Assert.StartsWith("40,30,700,500,", new EagleConfiguration().Get3appsValue("CSOA", "FormTest", ""));

            // A new form applies the stored placement when it is shown.
            FormCSOA second = new FormCSOA();
            second.Show();
            Assert.Equal(new System.Drawing.Size(700, 500), second.Size);
            Assert.Equal(new System.Drawing.Point(40, 30), second.Location);
            second.Close();
        }

        [Fact]
        public void LargeBlockGrowsTheRequestToTheMinimumAndLeavesOtherTextAlone()
        {
            // MinimmBlockSize sets the length that CreateLargeBlock grows a request to, at least.
            ViewCSOA view = new ViewCSOA { MinimmBlockSize = 2000 };
            string request = "<Q I=\"ItemReadDetail\"><F I=\"INRD0005\">1</F></Q>";
            string large = view.CreateLargeBlock(request);
            Assert.True(large.Length >= 2000);
            Assert.Contains("<F I=\"INRD0005\">1</F>", large);
            // Text that is not XML comes back unchanged.
            Assert.Equal("not xml", view.CreateLargeBlock("not xml"));
        }

        // Answers each FormInput that the menu opens, as a person would: types the values and presses OK.
        static string BuildRequest(FormCSOA form, string menuHandler, params string[][] answers)
        {
            // A WinForms timer fires on the UI thread, so it can reach the dialogs that the menu
            // handler opens while that handler is still running.
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
            System.Collections.Generic.List<System.Windows.Forms.Form> answered = new System.Collections.Generic.List<System.Windows.Forms.Form>();
            answer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form open in System.Windows.Forms.Application.OpenForms)
                {
                    // Skips other forms, dialogs already answered and dialogs not yet visible.
                    if (!(open is DalteVik.FormInput) || answered.Contains(open) || !open.Visible) continue;
                    // The n-th dialog gets the n-th answer set. Dialogs beyond the sets given get
                    // none, so every box in them falls back to 1.
                    string[] values = answered.Count < answers.Length ? answers[answered.Count] : new string[0];
                    answered.Add(open);
                    // Stops after as many dialogs as there are answer sets, or after one dialog
                    // when no sets are given.
                    if (answered.Count >= Math.Max(1, answers.Length)) answer.Stop();
                    // Fills textBox0, textBox1 and onward until a name is missing; boxes past the
                    // given values get 1. For example, the answers 4711, 2, a space and Y fill
                    // textBox0 to textBox3.
                    for (int i = 0; open.Controls["textBox" + i] != null; i++)
                        open.Controls["textBox" + i].Text = i < values.Length ? values[i] : "1";
                    typeof(DalteVik.FormInput).GetMethod("button1_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(open, new object[] { null, EventArgs.Empty });
                    // Answers one dialog per tick; any further dialog is handled on a later tick.
                    return;
                }
            };
            answer.Start();
            // Runs the private menu handler on the test thread, so it returns only after every
            // dialog it opened has been answered.
            typeof(FormCSOA).GetMethod(menuHandler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            answer.Stop();
            // The request the menu built is read from the RequestZZserver box.
            return Box(form, "RequestZZserver").Text;
        }

        static System.Windows.Forms.TextBox Box(FormCSOA form, string name)
        {
            return (System.Windows.Forms.TextBox)typeof(FormCSOA).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void ServiceMenuBuildsItsRequestFromTheAnswers()
        {
            Assert.NotNull(Settings.WindowsFolder);
            using (FormCSOA form = new FormCSOA())
            {
                form.Show();
                // The four answers fill the first dialog's boxes in order. The checks below find
                // three of them as F elements and no INRD0001 field.
                string request = BuildRequest(form, "daltevikItemReadDetailToolStripMenuItem_Click", new[] { "4711", "2", " ", "Y" });
                Assert.Contains("ItemReadDetail", request);
                Assert.Contains("<F I=\"INRD0005\">4711</F>", request);
                Assert.Contains("<F I=\"INRD0006\">2</F>", request);
                Assert.Contains("<F I=\"INRD0004\">Y</F>", request);
                Assert.DoesNotContain("INRD0001", request);
                form.Close();
            }
        }

        [Theory]
        [InlineData("kPosDaltevikPriceInquiryToolStripMenuItem_Click", "CartPriceInquiry")]
        [InlineData("kPosDaltevikBeginSubtotalToolStripMenuItem_Click", "BeginSubtotal")]
        [InlineData("kPosDaltevikItemToolStripMenuItem_Click", "CartItem")]
        [InlineData("kPosDaltevikTotalSubtotalToolStripMenuItem_Click", "TotalSubtotal")]
        [InlineData("daltevikCustomerPrivateLableCardsGetToolStripMenuItem_Click", "CustomerPrivateLabelCardsGet")]
        [InlineData("daltevikCustomerReadToolStripMenuItem_Click", "CustomerRead")]
        [InlineData("daltevikItemReadHistoryAndPromotionToolStripMenuItem_Click", "ItemReadHistoryAndPromotion")]
        public void EachServiceMenuRequestIsBuilt(string menuHandler, string requestName)
        {
            Assert.NotNull(Settings.WindowsFolder);
            using (FormCSOA form = new FormCSOA())
            {
                form.Show();
                // With no answers, every box gets 1, and only the request name is checked.
                Assert.Contains(requestName + "\">", BuildRequest(form, menuHandler));
                form.Close();
            }
        }

        [Fact]
        public void RepeatMenuSendsTheRequestTheGivenNumberOfTimesAndSummarizes()
        {
            Assert.NotNull(Settings.WindowsFolder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, new EagleConfiguration().GetCSOAHostPort());
            listener.Start();
            StringBuilder received = new StringBuilder();
            Thread relay = Relay(listener, 3, received);
            try
            {
                using (FormCSOA form = new FormCSOA())
                {
                    form.Show();
                    // Two answer sets cover two dialogs: the first holds the request fields, the
                    // second holds 3 and 0. The relay is set to serve three requests.
                    BuildRequest(form, "daltevikItemReadDetailToolStripMenuItem1_Click", new[] { "4711", "2", "", "" }, new[] { "3", "0" });
                    DateTime until = DateTime.Now.AddSeconds(30);
                    // The sends finish in the background, so the UI loop is pumped with DoEvents
                    // until the summary shows or 30 seconds pass.
                    while (!Box(form, "ResponseZZserver").Text.Contains("succeeded") && DateTime.Now < until)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    Assert.Contains("ItemReadDetail succeeded 3 times of 3.", Box(form, "ResponseZZserver").Text);
                    // Splitting the received requests on INRD0005 gives one more piece than there
                    // are matches, so 4 pieces means 3 requests arrived.
                    Assert.Equal(3, received.ToString().Split(new[] { "INRD0005" }, StringSplitOptions.None).Length - 1);
                    form.Close();
                }
            }
            finally
            {
                relay.Join(5000);
                listener.Stop();
            }
        }

        [Fact]
        public void FormatHexmlIndentsTheRequestOnlyWhileChecked()
        {
            Assert.NotNull(Settings.WindowsFolder);
            using (FormCSOA form = new FormCSOA())
            {
                form.Show();
                System.Windows.Forms.ToolStripMenuItem format = (System.Windows.Forms.ToolStripMenuItem)typeof(FormCSOA).GetField("formatHEXMLToolStripMenuItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
                Box(form, "RequestZZserver").Text = "<Q><F I=\"A\">1</F></Q>";
                // Well-formed text set into the box is reindented at once, two spaces per level.
                // Newlines are normalised to CRLF only for this comparison.
                Assert.Equal("<Q>\r\n  <F I=\"A\">1</F>\r\n</Q>", Box(form, "RequestZZserver").Text.Replace(Environment.NewLine, "\r\n"));
                Box(form, "RequestZZserver").Text = "<Q><F>";
                // Text that does not parse is left exactly as it was set.
                Assert.Equal("<Q><F>", Box(form, "RequestZZserver").Text);
                // Typing that makes the text well-formed formats it and leaves the caret where it was.
                System.Windows.Forms.TextBox box = Box(form, "RequestZZserver");
                box.Text = "<Q><F>1</F>";
                box.SelectionStart = box.Text.Length;
                box.SelectedText = "</Q>";
                Assert.Equal("<Q>\r\n  <F>1</F>\r\n</Q>", box.Text.Replace(Environment.NewLine, "\r\n"));
                // The caret was at 11 before the insert and at 11 + 4 = 15 after it. Reformatting
                // keeps that same offset, which in the new text lands just after <F>1</F>.
                Assert.Equal(15, box.SelectionStart);
                // Clicking the menu item turns formatting off, so text set afterwards stays as it
                // was set.
                format.PerformClick();
                Box(form, "RequestZZserver").Text = "<Q><F I=\"A\">1</F></Q>";
                Assert.Equal("<Q><F I=\"A\">1</F></Q>", Box(form, "RequestZZserver").Text);
                form.Close();
            }
        }
    }
}
