/*
 * Tests of the client's TCP exchanges with the queue server: the DHCP handshake before a first
 * request, a line feed inside a request value, error replies at both the raw and the service
 * level, and a CSOA request with its reply. Each test checks what the server logged or what the
 * client got back.
 */
using DalteVik.Catapult;
using DalteVik.VelmeDex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("servers")]
    public class ServerProtocolTests
    {
        readonly Servers _servers;

        public ServerProtocolTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void DhcpTerminalShakesHandsBeforeItsFirstRequest()
        {
            EagleTcp tcp = new EagleTcp();
            string status, code, flag;
            // The server logs the terminal number zero-padded to three digits, so 25 appears as
            // "025".
            Assert.True(tcp.Connect("127.0.0.1", Servers.QueuePort, false, false, new DhcpTerminal(25, "4142|GUID"), false, out status, out code, out flag), status);
            tcp.Disconnect();
            Assert.Contains("handshake 025 dhcp 4142|GUID", _servers.ServerLog());
        }

        [Fact]
        public void ARequestValueWithALineFeedArrivesWhole()
        {
            EagleTcp tcp;
            Assert.True(ConnectionHelper.Connect(out tcp));
            string response, preamble, error;
            // error is the assertion message, so a failed transmit shows its reason.
            Assert.True(ConnectionHelper.Transmit(ServiceFactory.GetService(tcp), "system_id=test|request=LogAuditPUT|log_message=two\nlines", out response, false, AvailableCommands.Queue, out preamble, out error), error);
            tcp.Disconnect();
            Assert.Contains("log_message=two\nlines", _servers.ServerLog());
        }

        [Fact]
        public void AnErrorReplyIsReportedAsAnError()
        {
            EagleTcp tcp = new EagleTcp();
            string status, code, flag, receive;
            Assert.True(tcp.Connect("127.0.0.1", Servers.QueuePort, false, false, false, out status, out code, out flag), status);
            // The server does not know "HELLO": Transmit returns false, sets the flag to "Y" and
            // ends the reply with the service error.
            Assert.False(tcp.Transmit("HELLO", out receive, out code, out flag, false));
            Assert.Equal("Y", flag);
            Assert.EndsWith("Service Error: Unknown request", receive);
            tcp.Disconnect();

            // program_error in the data file makes the server answer ProgramErrorGet with an
            // error.
            _servers.SetData(new JObject { ["program_error"] = "Program 7 failed", ["queue"] = new JArray() });
            Assert.True(ConnectionHelper.Connect(out tcp));
            IZZService zzs = ServiceFactory.GetService(tcp);
            BaseResponse response = ZZServiceProvider.ProgramErrorGet(zzs, new ZZLog(zzs));
            tcp.Disconnect();
            Assert.True(response.error);
            Assert.Equal("Program 7 failed", response.error_message);
        }

        [Fact]
        public void CsoaRequestIsAnsweredWithItsRReply()
        {
            EagleTcp tcp;
            // This connection's handshake is logged as "999 esoa".
            Assert.True(CSOAConnectionHelper.Connect(out tcp, true));
            IZZService zzs = ServiceFactory.GetZZServiceCSOA(tcp);
            ZZServerResponse response = ZZServiceCSOAProvider.ProcessCSOARequest(zzs, new ZZLog(zzs), "<ItemRead><I>" + new string('1', 5000) + "</I></ItemRead>");
            tcp.Disconnect();
            // The reply wraps the request's body in an R element carrying I="Y" and the request
            // name in S; the 5000 characters check that a long body arrives whole.
            Assert.Equal("<R I=\"Y\" S=\"ItemRead\"><I>" + new string('1', 5000) + "</I></R>", response.response);
            string error;
            Assert.False(CSOAServiceTranslator.HasError(response.response, out error));
            Assert.Contains("handshake 999 esoa", _servers.ServerLog());
        }
    }
}
