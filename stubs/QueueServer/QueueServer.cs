// Stand-in for the queue server and the CSOA server that the client reaches over EagleTcp, written
// from the client code (EagleTcp, ZZService, ZZServiceCSOA, ZZServiceProvider). It listens on
// 127.0.0.1 at the port given on its command line and speaks protocol 0 (text ended by a line feed)
// and, after "ECHO    PROTOCOL 1", protocol 1 (length, compress and encrypt flags, Blowfish body).
// It answers the dynamic-terminal handshake with TERMOK, joins the chunks of ZZ queue requests
// (XXQUE, XXECO, XXHEL) and CSOA requests (XXEXE, XXCBQ, XXCBR) and hands long replies out in parts.
// Queue requests (system_id=...|request=...|...) are answered in the JSON the client parses, from
// the data file: {"settings": {id: value}, "queue": [queue entries, each with a "file" or
// "patch": {protocol, user, password, directory, name, installer, fail_after_minutes, reboot_before,
// kill_before, reboot_after}],
// "file_root": folder that the FTP server serves, "program_error": text}. File sizes and MD5s are
// computed from file_root. A station action (StationAcquirePOST, StationInstallPOST) is answered from
// the queue entry with that queue_action (and product_id). What each entry went through is kept in memory for the run; every
// request is appended to the log file. It never hands out a CSOA licence key.
//
//   mono stubs/QueueServer/bin/QueueServer.exe <port> <data.json> <log file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using DalteVik.Catapult;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class QueueServer
{
    const int ChunkSize = 4000;
    static readonly Encoding Ansi = Encoding.Default;
    static string _dataFile, _logFile;
    static readonly object Lock = new object();
    static readonly Dictionary<int, string> Done = new Dictionary<int, string>();
    static int _tokens;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        _dataFile = args[1];
        _logFile = args.Length > 2 ? args[2] : "queue-server.log";
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log("listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Log(string line)
    {
        lock (Lock)
            File.AppendAllText(_logFile, DateTime.Now.ToString("HH:mm:ss") + " " + line + Environment.NewLine);
    }

    class Connection
    {
        public NetworkStream Stream;
        public int Protocol;
        public bool Encrypt;
        public StringBuilder Request = new StringBuilder();
        public List<string> ReplyParts = new List<string>();
    }

    static void Serve(TcpClient client)
    {
        Connection c = new Connection { Stream = client.GetStream() };
        try
        {
            string message;
            while ((message = Read(c)) != null)
            {
                string reply = Answer(c, message);
                Write(c, reply);
                if (message.StartsWith("ECHO    PROTOCOL"))
                    c.Protocol = message.EndsWith("1") ? 1 : 0;
            }
        }
        catch (IOException) { }
        finally { client.Close(); }
    }

    static int ReadByte(Stream s)
    {
        int b = s.ReadByte();
        if (b < 0) throw new IOException("closed");
        return b;
    }

    static byte[] ReadBytes(Stream s, int count)
    {
        byte[] data = new byte[count];
        for (int read = 0; read < count; )
        {
            int n = s.Read(data, read, count - read);
            if (n <= 0) throw new IOException("closed");
            read += n;
        }
        return data;
    }

    static string Read(Connection c)
    {
        if (c.Protocol == 0)
        {
            // The client writes a message and its line feed at once and then waits for the reply:
            // a line feed followed at once by more bytes is part of the text.
            List<byte> line = new List<byte>();
            int b;
            while (true)
            {
                while ((b = ReadByte(c.Stream)) != 10)
                    line.Add((byte)b);
                Thread.Sleep(20);
                if (!c.Stream.DataAvailable)
                    return Ansi.GetString(line.ToArray());
                line.Add(10);
            }
        }
        byte[] head = ReadBytes(c.Stream, 6);
        int size = int.Parse(Ansi.GetString(head, 0, 4));
        c.Encrypt = head[5] != (byte)'0';
        byte[] body = ReadBytes(c.Stream, c.Encrypt ? 8 * ((size + 7) / 8) : size);
        if (c.Encrypt)
            body = Cipher().DecryptAsBytes(body);
        return Ansi.GetString(body, 0, size);
    }

    static void Write(Connection c, string text)
    {
        byte[] body = Ansi.GetBytes(text);
        List<byte> package = new List<byte>();
        if (c.Protocol == 0)
        {
            package.AddRange(body);
            package.Add(10);
        }
        else
        {
            package.AddRange(Ansi.GetBytes(body.Length.ToString("0000") + "0" + (c.Encrypt ? "3" : "0")));
            package.AddRange(c.Encrypt ? Cipher().EncryptAsBytes(body) : body);
        }
        c.Stream.Write(package.ToArray(), 0, package.Count);
    }

    // The key EagleTcp uses.
    static Blowfish Cipher()
    {
        return new Blowfish(Ansi.GetBytes("BLOWFISH_KEY_PLACEHOLDER"));
    }

    // A reply is the error flag (Y for an error), a two-letter code and the text.
    static string Answer(Connection c, string message)
    {
        if (message.StartsWith("ECHO    PROTOCOL"))
            return "OKAY";
        if (message.Contains(" dhcp ") || message.Contains(" esoa "))
        {
            Log("handshake " + message);
            return "N00TERMOK";
        }
        if (message.StartsWith("ZZE2C   XX") && message.Length >= 17)
            return Queue(c, message);
        if (message.StartsWith("ZZSERVER"))
            return Csoa(c, message);
        Log("unknown " + message);
        return "YZUUnknown request";
    }

    // ZZE2C   XX + QUE|ECO|HEL + 0000 (a part) or 0101 (the last part) + counters + text.
    static string Queue(Connection c, string message)
    {
        string kind = message.Substring(10, 3);
        bool last = message.Substring(13, 4) == "0101" || kind == "HEL";
        if (kind == "QUE" && !last && c.ReplyParts.Count > 0 && message.Length == 23)
        {
            int part = int.Parse(message.Substring(17, 3));
            return "N00" + part.ToString("00") + c.ReplyParts.Count.ToString("00") + c.ReplyParts[part - 1];
        }
        string text = message.Substring(kind == "HEL" ? 17 : last ? 23 : 21);
        c.Request.Append(text);
        if (!last)
            return "N00" + "0000";
        string request = c.Request.ToString();
        c.Request.Clear();
        string reply = kind == "QUE" ? QueueRequest(request) : request;
        c.ReplyParts = Split(reply);
        return "N00" + "001" + c.ReplyParts.Count.ToString("000") + c.ReplyParts[0];
    }

    // ZZSERVER + XXEXE|XXCBQ|CBQ|CBR|HEL + counters + text; XXCBR asks for a part of the reply.
    static string Csoa(Connection c, string message)
    {
        string rest = message.Substring(8);
        string kind = rest.StartsWith("XX") ? rest.Substring(2, 3) : rest.Substring(0, 3);
        string counters = rest.Substring(rest.StartsWith("XX") ? 5 : 3);
        string text = counters.Length > 8 ? counters.Substring(8) : "";
        if (kind == "CBR" && rest.StartsWith("XX"))
        {
            int part = int.Parse(counters.Substring(4, 2));
            return "N00" + part.ToString("00") + c.ReplyParts.Count.ToString("00") + c.ReplyParts[part - 1];
        }
        c.Request.Append(text);
        if (counters.StartsWith("0000"))
            return "N00" + "0000";
        string request = c.Request.ToString();
        c.Request.Clear();
        Log("CSOA " + kind + " " + request);
        c.ReplyParts = Split(CsoaReply(request));
        return "N00" + "01" + c.ReplyParts.Count.ToString("00") + c.ReplyParts[0];
    }

    static List<string> Split(string text)
    {
        List<string> parts = new List<string>();
        for (int i = 0; i < text.Length || parts.Count == 0; i += ChunkSize)
            parts.Add(text.Substring(i, Math.Min(ChunkSize, text.Length - i)));
        return parts;
    }

    // A CSOA request is XML; the reply names it and gives its values back, or says why it cannot.
    static string CsoaReply(string request)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);
            XmlElement reply = doc.CreateElement("R");
            reply.SetAttribute("I", "Y");
            reply.SetAttribute("S", doc.DocumentElement.Name);
            reply.InnerXml = doc.DocumentElement.InnerXml;
            return reply.OuterXml;
        }
        catch (XmlException ex)
        {
            return "<R I=\"N\"><M>" + System.Security.SecurityElement.Escape(ex.Message) + "</M></R>";
        }
    }

    static JObject Data()
    {
        lock (Lock)
            return JObject.Parse(File.ReadAllText(_dataFile));
    }

    static JObject Entry(JObject data, string sequence)
    {
        return (data["queue"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(e => (string)e["queue_sequence"] == sequence);
    }

    static string QueueRequest(string request)
    {
        Log("request " + request);
        Dictionary<string, string> p = new Dictionary<string, string>();
        foreach (string pair in request.Split('|'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) p[pair.Substring(0, eq)] = pair.Substring(eq + 1);
        }
        string api = p.ContainsKey("request") ? p["request"] : "";
        string seq = p.ContainsKey("queue_sequence") ? p["queue_sequence"] : "";
        JObject data = Data();
        JObject entry = Entry(data, seq);
        JObject reply = new JObject { ["error"] = false };
        if (api == "StationAcquirePOST" || api == "StationInstallPOST")
        {
            // A station action is answered from the queue entry of that action (and product, when one is named).
            entry = (data["queue"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(e => (string)e["queue_action"] == p["queue_action"]
                && (!p.ContainsKey("product_id") || p["product_id"] == "-1" || (string)e["product_id"] == p["product_id"]));
            if (entry == null) return Error("no queue entry for " + p["queue_action"]);
            seq = (string)entry["queue_sequence"];
            reply["queue_sequence"] = entry["queue_sequence"];
            api = api == "StationAcquirePOST" ? "FileAcquirePOST" : "FileInstallPOST";
        }
        switch (api)
        {
            case "SettingsGET":
            case "InfoPUT":
                reply["setting_entries"] = new JArray(((data["settings"] as JObject) ?? new JObject()).Properties()
                    .Select(s => new JObject { ["setting_id"] = s.Name, ["setting_value"] = (string)s.Value }));
                break;
            case "QueueGET":
            case "QueueReloadGET":
                lock (Lock)
                    reply["queue_entries"] = new JArray((data["queue"] as JArray ?? new JArray()).OfType<JObject>()
                        .Where(e => !Done.ContainsKey((int)e["queue_sequence"]))
                        .Select(e => { JObject q = (JObject)e.DeepClone(); q.Remove("file"); q.Remove("patch"); return q; }));
                break;
            case "QueueAcceptPOST":
            case "QueueInProcessPOST":
                if (entry == null) return Error("no queue entry " + seq);
                reply["cancel_requested"] = entry["cancel_requested"] ?? false;
                break;
            case "FileAcquirePOST":
            case "ClientPatchPOST":
                JObject file = entry == null ? null : (entry["file"] ?? entry["patch"]) as JObject;
                if (file == null) return Error("no file for queue entry " + seq);
                reply["protocol"] = file["protocol"] ?? "FTP";
                reply["protocol_user"] = file["user"];
                reply["protocol_password"] = file["password"];
                reply["source_directory"] = file["directory"];
                reply["source_file_name"] = file["name"];
                reply["file_name"] = file["name"];
                AddSizeAndHash(reply, data, file);
                reply["transfer_token"] = "token-" + Interlocked.Increment(ref _tokens);
                break;
            case "FileInstallPOST":
                JObject install = entry == null ? null : entry["file"] as JObject;
                if (install == null) return Error("no file for queue entry " + seq);
                reply["installer"] = install["installer"] ?? "";
                reply["fail_after_minutes"] = install["fail_after_minutes"] ?? 0;
                foreach (string flag in new[] { "reboot_before", "kill_before", "reboot_after" })
                    reply[flag] = install[flag] ?? false;
                reply["file_name"] = install["name"];
                AddSizeAndHash(reply, data, install);
                reply.Remove("file_size");
                break;
            case "QueueCompletePOST":
            case "QueueRebootingPOST":
                lock (Lock)
                    Done[int.Parse(seq)] = api == "QueueRebootingPOST" ? "rebooting" : p["queue_status"];
                Log("queue entry " + seq + " " + Done[int.Parse(seq)]);
                break;
            case "TransferTokenGET":
                reply["transfer_token"] = "token-" + Interlocked.Increment(ref _tokens);
                break;
            case "ProgramErrorGET":
                if (data["program_error"] != null) return Error((string)data["program_error"]);
                break;
            case "ProductSetGET":
                reply["product_set"] = new JArray();
                break;
            case "DirectoryListPUT":
                reply["file_entries"] = new JArray();
                break;
            case "StationResetIdPOST":
            case "TransferTokenPUT":
            case "LogAuditPUT":
            case "LogErrorPUT":
                break;
            default:
                return Error("unknown request " + api);
        }
        return reply.ToString(Newtonsoft.Json.Formatting.None);
    }

    static void AddSizeAndHash(JObject reply, JObject data, JObject file)
    {
        string path = Path.Combine((string)data["file_root"] ?? ".", ((string)file["directory"] ?? "").TrimStart('/'), (string)file["name"] ?? "");
        if (!File.Exists(path))
            return;
        reply["file_size"] = new FileInfo(path).Length;
        using (MD5 md5 = MD5.Create())
        using (FileStream stream = File.OpenRead(path))
            reply["file_md5_hash"] = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
    }

    static string Error(string message)
    {
        Log("error " + message);
        return new JObject { ["error"] = true, ["error_message"] = message }.ToString(Newtonsoft.Json.Formatting.None);
    }
}
