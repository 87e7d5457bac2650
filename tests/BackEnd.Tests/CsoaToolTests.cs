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
        // A relay on the CSOA port that joins the Q-frames of each request and answers it in two R-frames.
        static Thread Relay(TcpListener listener, int requests, StringBuilder received)
        {
            Thread relay = new Thread(() =>
            {
                for (int r = 0; r < requests; r++)
                    using (Socket socket = listener.AcceptSocket())
                    {
                        StringBuilder request = new StringBuilder();
                        byte[] buffer = new byte[4005];
                        while (true)
                        {
                            int read = 0, length = 5;
                            while (read < length)
                            {
                                read += socket.Receive(buffer, read, (read < 5 ? 5 : length) - read, SocketFlags.None);
                                if (read == 5) length = 5 + (buffer[1] == buffer[3] && buffer[2] == buffer[4] ? 0 : 4000);
                                if (read == 5 && length == 5) { socket.ReceiveTimeout = 500; try { read += socket.Receive(buffer, 5, 4000, SocketFlags.None); } catch (SocketException) { } break; }
                            }
                            string frame = Encoding.ASCII.GetString(buffer, 0, read);
                            request.Append(frame.Substring(5));
                            if (frame.Substring(1, 2) == frame.Substring(3, 2)) break;
                        }
                        lock (received) received.AppendLine(request.ToString());
                        string answer = "<R I=\"Y\">" + request.Length + "</R>";
                        socket.Send(Encoding.ASCII.GetBytes("R0102" + answer.Substring(0, 5)));
                        Thread.Sleep(200);
                        socket.Send(Encoding.ASCII.GetBytes("R0202" + answer.Substring(5)));
                        Thread.Sleep(200);
                    }
            });
            relay.Start();
            return relay;
        }

        [Fact]
        public void SendFramesTheRequestAndEachSendWaitsForItsOwnAnswer()
        {
            Assert.NotNull(Settings.WindowsFolder);
            int port = new EagleConfiguration().GetCSOAHostPort();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            StringBuilder received = new StringBuilder();
            Thread relay = Relay(listener, 2, received);
            try
            {
                ViewCSOA view = new ViewCSOA();
                string request = "<Q>" + new string('x', 4500) + "</Q>";
                string first = null, second = null;
                view.Send(request, answer => first = answer);
                view.Send("<Q>short</Q>", answer => second = answer);
                Assert.Equal("<R I=\"Y\">" + request.Length + "</R>", first);
                Assert.Equal("<R I=\"Y\">12</R>", second);
                Assert.Contains(request, received.ToString());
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
            new ViewCSOA().Send("<Q/>", a => answer = a);
            Assert.Contains("ConnectionRefused", answer);
            string log = Path.Combine(DalteVik.CSOATest.CSOAHelper.GetProductDataPath(), "csoa_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("CSOA Exception", File.ReadAllText(log));
        }

        [Fact]
        public void WindowSizeAndPlaceAreKeptAcrossRuns()
        {
            Assert.NotNull(Settings.WindowsFolder);
            new EagleConfiguration().Write3appsValue("CSOA", "FormTest", "");
            FormCSOA first = new FormCSOA();
            first.Show();
            first.Location = new System.Drawing.Point(40, 30);
            first.Size = new System.Drawing.Size(700, 500);
            first.Close();
            Assert.StartsWith("40,30,700,500,", new EagleConfiguration().Get3appsValue("CSOA", "FormTest", ""));

            FormCSOA second = new FormCSOA();
            second.Show();
            Assert.Equal(new System.Drawing.Size(700, 500), second.Size);
            Assert.Equal(new System.Drawing.Point(40, 30), second.Location);
            second.Close();
        }

        [Fact]
        public void LargeBlockGrowsTheRequestToTheMinimumAndLeavesOtherTextAlone()
        {
            ViewCSOA view = new ViewCSOA { MinimmBlockSize = 2000 };
            string request = "<Q I=\"ItemReadDetail\"><F I=\"INRD0005\">1</F></Q>";
            string large = view.CreateLargeBlock(request);
            Assert.True(large.Length >= 2000);
            Assert.Contains("<F I=\"INRD0005\">1</F>", large);
            Assert.Equal("not xml", view.CreateLargeBlock("not xml"));
        }

        // Answers each FormInput that the menu opens, as a person would: types the values and presses OK.
        static string BuildRequest(FormCSOA form, string menuHandler, params string[][] answers)
        {
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
            System.Collections.Generic.List<System.Windows.Forms.Form> answered = new System.Collections.Generic.List<System.Windows.Forms.Form>();
            answer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form open in System.Windows.Forms.Application.OpenForms)
                {
                    if (!(open is DalteVik.FormInput) || answered.Contains(open) || !open.Visible) continue;
                    string[] values = answered.Count < answers.Length ? answers[answered.Count] : new string[0];
                    answered.Add(open);
                    if (answered.Count >= Math.Max(1, answers.Length)) answer.Stop();
                    for (int i = 0; open.Controls["textBox" + i] != null; i++)
                        open.Controls["textBox" + i].Text = i < values.Length ? values[i] : "1";
                    typeof(DalteVik.FormInput).GetMethod("button1_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(open, new object[] { null, EventArgs.Empty });
                    return;
                }
            };
            answer.Start();
            typeof(FormCSOA).GetMethod(menuHandler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            answer.Stop();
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
                    BuildRequest(form, "daltevikItemReadDetailToolStripMenuItem1_Click", new[] { "4711", "2", "", "" }, new[] { "3", "0" });
                    DateTime until = DateTime.Now.AddSeconds(30);
                    while (!Box(form, "ResponseZZserver").Text.Contains("succeeded") && DateTime.Now < until)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    Assert.Contains("ItemReadDetail succeeded 3 times of 3.", Box(form, "ResponseZZserver").Text);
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
                Assert.Equal("<Q>\r\n  <F I=\"A\">1</F>\r\n</Q>", Box(form, "RequestZZserver").Text.Replace(Environment.NewLine, "\r\n"));
                Box(form, "RequestZZserver").Text = "<Q><F>";
                Assert.Equal("<Q><F>", Box(form, "RequestZZserver").Text);
                format.PerformClick();
                Box(form, "RequestZZserver").Text = "<Q><F I=\"A\">1</F></Q>";
                Assert.Equal("<Q><F I=\"A\">1</F></Q>", Box(form, "RequestZZserver").Text);
                form.Close();
            }
        }
    }
}
