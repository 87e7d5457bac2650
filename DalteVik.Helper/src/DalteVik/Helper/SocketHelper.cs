/*
 * Sends one string to a TCP listener on the loopback address, with the port taken from
 * EagleConfiguration. It returns "OK" once the bytes are handed to Send; on any failure it logs
 * the exception and returns an empty string. No reply is read.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace DalteVik.Helper
{
    public static class SocketHelper
    {
       public static string SocketTalker(string StringToSend)
        {
            string retval = String.Empty;
            try
            {
                EagleConfiguration ec = new EagleConfiguration();
                IPAddress ipAddress = IPAddress.Loopback;
                int port = ec.GetBeakPort();
                IPEndPoint endPoint = new IPEndPoint(ipAddress, port);
                using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Connect throws if nothing listens on the port, and the catch below turns
                    // that into an empty result.
                    sock.Connect(endPoint);
                    // A trailing NUL character is appended to the text before it is encoded with
                    // Encoding.Default.
                    sock.Send(Encoding.Default.GetBytes(StringToSend + "\0"));
                    retval = "OK";
                }
            }
            catch (Exception x)
            {
                EagleLog.Write("SocketTalker Exception, Message = " + x.Message, EagleLog.LogEntryType.Exception);
            }
            return retval;
        }
    }
}
