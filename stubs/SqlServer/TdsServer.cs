// Stand-in for SQL Server: as much TDS 7.4 as System.Data.SqlClient uses. PRELOGIN (no
// encryption), LOGIN7, SQL batches, RPC (sp_executesql and named procedures with output
// parameters and a return status) and attention. Result columns go back as NVARCHAR(MAX).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private readonly TcpListener listener;
        private readonly string login;
        private readonly string password;

        public Catalogs Catalogs { get; private set; }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <param name="port">0 takes a free port</param>
        public TdsServer(int port, string dataFolder, string login, string password)
        {
            // Listens on the loopback address only, while SQL Server can accept connections on any
            // interface.
            listener = new TcpListener(IPAddress.Loopback, port);
            Catalogs = new Catalogs(dataFolder);
            this.login = login;
            this.password = password;
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (SocketException) { return; }
                    new Thread(() => new Session(this, client).Run()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private class Session
        {
            private const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
            private const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
            private const ushort More = 0x01, Failed = 0x02, Count = 0x10, Attn = 0x20;
            public static readonly byte[] CollationBytes = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

            private readonly TdsServer server;
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            private int packetSize = 4096;
            private string database;

            public Session(TdsServer server, TcpClient client)
            {
                this.server = server;
                this.client = client;
                stream = client.GetStream();
            }

            public void Run()
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = Receive(out type)) != null)
                    {
                        TokenWriter w = new TokenWriter();
                        switch (type)
                        {
                            case PreLogin: PreLoginReply(w); break;
                            case Login7: if (!LoginReply(message, w)) { Send(w); return; } break;
                            case Batch:
                            case Rpc:
                                try
                                {
                                    if (type == Batch) RunBatch(message, w); else RunRpc(message, w);
                                }
                                catch (SqlError ex)
                                {
                                    w.Error(ex.Number, 16, ex.Message);
                                    w.Done(type == Batch ? DoneToken : DoneProc, Failed, 0, 0);
                                }
                                break;
                            // Attention is answered at once. Each request runs to completion
                            // before the next packet is read, so nothing is ever cancelled, unlike
                            // SQL Server, which stops the running request.
                            case Attention: w.Done(DoneToken, Attn, 0, 0); break;
                            default: w.Done(DoneToken, 0, 0, 0); break;
                        }
                        Send(w);
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                finally { client.Close(); }
            }

            private byte[] Receive(out byte type)
            {
                MemoryStream message = new MemoryStream();
                type = 0;
                while (true)
                {
                    byte[] header = ReadExactly(8);
                    if (header == null)
                        return null;
                    type = header[0];
                    byte[] body = ReadExactly(((header[2] << 8) | header[3]) - 8);
                    if (body == null)
                        return null;
                    message.Write(body, 0, body.Length);
                    if ((header[1] & 0x01) != 0)
                        return message.ToArray();
                }
            }

            private byte[] ReadExactly(int count)
            {
                byte[] buffer = new byte[count];
                for (int read = 0, n; read < count; read += n)
                    if ((n = stream.Read(buffer, read, count - read)) == 0)
                        return null;
                return buffer;
            }

            private void Send(TokenWriter w)
            {
                byte[] data = w.ToArray();
                int chunk = packetSize - 8;
                byte packetId = 1;
                for (int offset = 0; offset == 0 || offset < data.Length; offset += chunk)
                {
                    int length = Math.Min(chunk, data.Length - offset);
                    bool last = offset + length >= data.Length;
                    byte[] packet = new byte[length + 8];
                    packet[0] = Reply;
                    packet[1] = (byte)(last ? 0x01 : 0x00);
                    packet[2] = (byte)(packet.Length >> 8);
                    packet[3] = (byte)packet.Length;
                    packet[5] = 0x33;
                    packet[6] = packetId++;
                    Buffer.BlockCopy(data, offset, packet, 8, length);
                    stream.Write(packet, 0, packet.Length);
                    if (last)
                        break;
                }
            }

            /// <summary>VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off).</summary>
            private void PreLoginReply(TokenWriter w)
            {
                // Encryption is declared unsupported, so a client that requires encryption cannot
                // connect, while SQL Server can encrypt the connection with TLS.
                byte[][] options = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
                byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
                int offset = options.Length * 5 + 1;
                for (int i = 0; i < options.Length; i++)
                {
                    w.Bytes(tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length);
                    offset += options[i].Length;
                }
                w.Bytes(0xFF);
                foreach (byte[] option in options)
                    w.Bytes(option);
            }

            private static string LoginField(byte[] m, int at, bool obfuscated = false)
            {
                int offset = BitConverter.ToUInt16(m, at), length = BitConverter.ToUInt16(m, at + 2) * 2;
                byte[] text = new byte[length];
                Buffer.BlockCopy(m, offset, text, 0, length);
                if (obfuscated)
                    for (int i = 0; i < length; i++)
                    {
                        int b = text[i] ^ 0xA5;
                        text[i] = (byte)((b >> 4) | ((b & 0x0F) << 4));
                    }
                return Encoding.Unicode.GetString(text);
            }

            private bool LoginReply(byte[] m, TokenWriter w)
            {
                string user = LoginField(m, 40), password = LoginField(m, 44, true), catalog = LoginField(m, 68);
                database = catalog.Length == 0 ? "master" : catalog;
                // One configured login and password are the only credentials accepted, where SQL
                // Server checks them against its own logins.
                if (user != server.login || password != server.password)
                {
                    w.Error(18456, 14, "Login failed for user '" + user + "'.");
                    w.Done(DoneToken, Failed, 0, 0);
                    return false;
                }
                if (!server.Catalogs.Exists(database))
                {
                    w.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                    w.Done(DoneToken, Failed, 0, 0);
                    return false;
                }
                int requested = BitConverter.ToInt32(m, 8);
                w.EnvChange(1, w.BVarchar(database), w.BVarchar("master"));
                w.EnvChange(7, w.Prefixed(CollationBytes), new byte[] { 0 });
                w.EnvChange(4, w.BVarchar(requested.ToString()), w.BVarchar(packetSize.ToString()));
                TokenWriter ack = new TokenWriter();
                ack.Bytes(0x01, 0x74, 0x00, 0x00, 0x04);
                ack.Bytes(ack.BVarchar("Microsoft SQL Server"));
                ack.Bytes(16, 0, 0x07, 0xD0);
                w.Bytes(0xAD);
                w.UShort(ack.Length);
                w.Bytes(ack.ToArray());
                w.Done(DoneToken, 0, 0, 0);
                // The client's requested packet size is granted as it is, with no bounds applied,
                // unlike SQL Server, which keeps it within its own limits.
                packetSize = requested;
                return true;
            }

            private static int SkipHeaders(byte[] m)
            {
                return BitConverter.ToInt32(m, 0);
            }

            private void RunBatch(byte[] m, TokenWriter w)
            {
                int start = SkipHeaders(m);
                Run(Encoding.Unicode.GetString(m, start, m.Length - start), null, w, DoneToken);
            }

            /// <summary>
            /// Each result set with its DONE, then a last DONE with the rows changed.
            /// </summary>
            private void Run(string sql, IDictionary<string, object> parameters, TokenWriter w, byte done)
            {
                List<ResultSet> results = new List<ResultSet>();
                int changed = server.Catalogs.Execute(database, sql, parameters, results);
                foreach (ResultSet set in results)
                {
                    w.Results(set);
                    w.Done(done == DoneToken ? DoneToken : DoneInProc, More | Count, 0xC1, set.Rows.Count);
                }
                w.Done(done, changed < 0 ? (ushort)0 : Count, 0, Math.Max(changed, 0));
            }

            private void RunRpc(byte[] m, TokenWriter w)
            {
                RpcReader r = new RpcReader(m, SkipHeaders(m));
                string name = r.ProcedureName();
                List<RpcReader.Parameter> parameters = r.Parameters();
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 2; i < parameters.Count; i++)
                        values[parameters[i].Name] = parameters[i].Value;
                    // The declaration string in the second parameter is never read, so values keep
                    // the types they arrived in. SQL Server would convert each value to its
                    // declared type.
                    Run((string)parameters[0].Value, values, w, DoneProc);
                    return;
                }
                Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, object> outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (RpcReader.Parameter p in parameters)
                    args[p.Name] = p.Value;
                int status = server.Catalogs.ExecuteProcedure(database, name, args, outputs);
                w.Bytes(0x79);
                w.Int(status);
                for (int i = 0; i < parameters.Count; i++)
                    if (parameters[i].Output)
                    {
                        object value;
                        outputs.TryGetValue(parameters[i].Name, out value);
                        w.ReturnValue(i, "@" + parameters[i].Name, value == null ? null : value.ToString());
                    }
                w.Done(DoneProc, 0, 0, 0);
            }
        }

        /// <summary>Reads an RPC request: the procedure's name or id, then its parameters.</summary>
        private class RpcReader
        {
            public class Parameter
            {
                public string Name;
                public bool Output;
                public object Value;
            }

            private readonly byte[] m;
            private int at;

            public RpcReader(byte[] message, int start)
            {
                m = message;
                at = start;
            }

            private int Byte() { return m[at++]; }
            private int UShort() { at += 2; return BitConverter.ToUInt16(m, at - 2); }
            private string Unicode(int bytes) { at += bytes; return Encoding.Unicode.GetString(m, at - bytes, bytes); }

            public string ProcedureName()
            {
                int length = UShort();
                // Of the procedures sent by number, only 10 is understood. Any other number yields
                // an empty name and then error 2812, while SQL Server runs each of its numbered
                // system procedures.
                string name = length == 0xFFFF ? (UShort() == 10 ? "sp_executesql" : "") : Unicode(length * 2);
                UShort();
                return name;
            }

            public List<Parameter> Parameters()
            {
                List<Parameter> parameters = new List<Parameter>();
                while (at < m.Length && m[at] != 0x80 && m[at] != 0xFF)
                {
                    Parameter p = new Parameter { Name = Unicode(Byte() * 2).TrimStart('@') };
                    p.Output = (Byte() & 0x01) != 0;
                    p.Value = Value();
                    parameters.Add(p);
                }
                return parameters;
            }

            /// <summary>NVARCHAR, NCHAR, INTN and BITN: the types that SqlClient sends for the back end's values.</summary>
            private object Value()
            {
                int type = Byte();
                switch (type)
                {
                    case 0xE7:
                    case 0xEF:
                        int max = UShort();
                        at += 5;
                        if (max != 0xFFFF)
                        {
                            int length = UShort();
                            return length == 0xFFFF ? null : Unicode(length);
                        }
                        ulong total = BitConverter.ToUInt64(m, at);
                        at += 8;
                        if (total == ulong.MaxValue)
                            return null;
                        StringBuilder text = new StringBuilder();
                        for (int chunk; (chunk = BitConverter.ToInt32(m, at)) != 0; )
                        {
                            at += 4;
                            text.Append(Unicode(chunk));
                        }
                        at += 4;
                        return text.ToString();
                    case 0x26:
                    case 0x68:
                        Byte();
                        int size = Byte();
                        at += size;
                        switch (size)
                        {
                            case 0: return null;
                            case 1: return (long)m[at - 1];
                            case 2: return (long)BitConverter.ToInt16(m, at - 2);
                            case 4: return (long)BitConverter.ToInt32(m, at - 4);
                            default: return BitConverter.ToInt64(m, at - 8);
                        }
                    default:
                        // Every other parameter type is refused, although SQL Server accepts all
                        // TDS types.
                        throw new SqlError(8016, "Parameter type 0x" + type.ToString("X2") + " is not supported.");
                }
            }
        }

        /// <summary>Writes tokens, little-endian.</summary>
        private class TokenWriter
        {
            private readonly MemoryStream data = new MemoryStream();

            public int Length { get { return (int)data.Length; } }
            public byte[] ToArray() { return data.ToArray(); }

            public void Bytes(params byte[] bytes) { data.Write(bytes, 0, bytes.Length); }
            public void UShort(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
            public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }

            public byte[] Prefixed(byte[] bytes)
            {
                byte[] result = new byte[bytes.Length + 1];
                result[0] = (byte)bytes.Length;
                Buffer.BlockCopy(bytes, 0, result, 1, bytes.Length);
                return result;
            }

            /// <summary>A string with its length in characters in one byte.</summary>
            public byte[] BVarchar(string s)
            {
                byte[] text = Encoding.Unicode.GetBytes(s);
                byte[] result = Prefixed(text);
                result[0] = (byte)s.Length;
                return result;
            }

            private void UsVarchar(string s)
            {
                UShort(s.Length);
                Bytes(Encoding.Unicode.GetBytes(s));
            }

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
            {
                Bytes(0xE3);
                UShort(1 + newValue.Length + oldValue.Length);
                Bytes(type);
                Bytes(newValue);
                Bytes(oldValue);
            }

            public void Error(int number, byte severity, string message)
            {
                TokenWriter e = new TokenWriter();
                e.Int(number);
                e.Bytes(1, severity);
                e.UsVarchar(message);
                e.Bytes(e.BVarchar("127.0.0.1"));
                e.Bytes(0);
                e.Int(1);
                Bytes(0xAA);
                UShort(e.Length);
                Bytes(e.ToArray());
            }

            public void Done(byte token, ushort status, ushort command, long rows)
            {
                Bytes(token);
                UShort(status);
                UShort(command);
                Bytes(BitConverter.GetBytes(rows));
            }

            /// <summary>COLMETADATA with every column NVARCHAR(MAX), then a ROW a row.</summary>
            public void Results(ResultSet set)
            {
                // A client that reads a column as an int, decimal or DateTime gets text here,
                // where SQL Server would send the column's own type.
                Bytes(0x81);
                UShort(set.Columns.Count);
                foreach (string column in set.Columns)
                {
                    Int(0);
                    UShort(0x0001);
                    Bytes(0xE7, 0xFF, 0xFF);
                    Bytes(Session.CollationBytes);
                    Bytes(BVarchar(column));
                }
                foreach (string[] row in set.Rows)
                {
                    Bytes(0xD1);
                    foreach (string value in row)
                    {
                        if (value == null)
                        {
                            Bytes(BitConverter.GetBytes(ulong.MaxValue));
                            continue;
                        }
                        byte[] text = Encoding.Unicode.GetBytes(value);
                        Bytes(BitConverter.GetBytes((ulong)text.Length));
                        if (text.Length > 0)
                        {
                            Int(text.Length);
                            Bytes(text);
                        }
                        Int(0);
                    }
                }
            }

            /// <summary>An output parameter's value as NVARCHAR(4000).</summary>
            public void ReturnValue(int ordinal, string name, string value)
            {
                // Outputs come back as text even where the client declared another type, such as
                // int, whereas SQL Server returns each output in its declared type.
                Bytes(0xAC);
                UShort(ordinal);
                Bytes(BVarchar(name));
                Bytes(0x01);
                Int(0);
                UShort(0x0001);
                Bytes(0xE7);
                UShort(8000);
                Bytes(Session.CollationBytes);
                if (value == null)
                    UShort(0xFFFF);
                else
                {
                    UShort(value.Length * 2);
                    Bytes(Encoding.Unicode.GetBytes(value));
                }
            }
        }
    }
}
