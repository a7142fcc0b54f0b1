// Stand-in for Pyrolite's Razorvine.Pyro.PyroProxy: a Pyro4 client (wire protocol 48, serpent serializer) over one TCP connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Razorvine.Pyro
{
    public class PyroException : Exception
    {
        public PyroException(string message) : base(message) { }
    }

    public class PyroProxy
    {
        const ushort ProtocolVersion = 48, SerpentId = 1;
        const ushort MsgConnect = 1, MsgConnectOk = 2, MsgConnectFail = 3, MsgInvoke = 4, MsgResult = 5;
        const ushort FlagException = 1, FlagMetaOnConnect = 16;

        readonly string host;
        readonly int port;
        readonly string objectId;
        readonly object sync = new object();
        TcpClient client;
        Stream stream;
        ushort seq;

        public PyroProxy(string host, int port, string objectId)
        {
            this.host = host;
            this.port = port;
            this.objectId = objectId;
        }

        /// <summary>Calls a method of the remote object; tuples come back as object[], lists as List&lt;object&gt;, dicts as Dictionary&lt;object, object&gt;.</summary>
        public object call(string method, params object[] arguments)
        {
            lock (sync)
            {
                try
                {
                    Connect();
                    var body = Serpent.Dump(new object[] { objectId, method, arguments ?? new object[0], new Dictionary<object, object>() });
                    Send(MsgInvoke, 0, body);
                    var reply = Receive(MsgResult, out ushort flags);
                    object result = Serpent.Load(reply);
                    if ((flags & FlagException) != 0)
                        throw RemoteError(result);
                    return result;
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                    Close();
                    throw;
                }
            }
        }

        void Connect()
        {
            if (client != null)
                return;
            // A refused connection is tried again for two seconds, as Windows does for a port on
            // this machine, so that a daemon still starting up is reached.
            for (var until = DateTime.Now.AddSeconds(2); client == null; )
            {
                try
                {
                    client = new TcpClient(host, port) { NoDelay = true };
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused && DateTime.Now < until)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            stream = client.GetStream();
            // With the object's metadata asked for, the daemon rejects the connection to an object it does not know.
            var handshake = new Dictionary<object, object> { { "handshake", "hello" }, { "object", objectId } };
            Send(MsgConnect, FlagMetaOnConnect, Serpent.Dump(handshake));
            var reply = Receive(0, out ushort flags, out ushort type);
            object data = Serpent.Load(reply);
            if (type != MsgConnectOk)
            {
                Close();
                throw new PyroException("connection rejected, reason: " + data);
            }
        }

        void Send(ushort type, ushort flags, byte[] data)
        {
            seq++;
            int checksum = (type + ProtocolVersion + data.Length + SerpentId + flags + seq + 0x34E9) & 0xffff;
            var header = new MemoryStream(24);
            header.Write(Encoding.ASCII.GetBytes("PYRO"), 0, 4);
            foreach (ushort v in new ushort[] { ProtocolVersion, type, flags, seq })
                WriteUInt16(header, v);
            foreach (byte b in BitConverter.GetBytes(data.Length).Reverse())
                header.WriteByte(b);
            foreach (ushort v in new ushort[] { SerpentId, 0, 0, (ushort)checksum })
                WriteUInt16(header, v);
            stream.Write(header.ToArray(), 0, 24);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        byte[] Receive(ushort expected, out ushort flags) => Receive(expected, out flags, out _);

        byte[] Receive(ushort expected, out ushort flags, out ushort type)
        {
            var h = ReadExactly(24);
            if (Encoding.ASCII.GetString(h, 0, 4) != "PYRO")
                throw new PyroException("invalid data received");
            ushort version = UInt16(h, 4);
            type = UInt16(h, 6);
            flags = UInt16(h, 8);
            ushort replySeq = UInt16(h, 10);
            int length = (h[12] << 24) | (h[13] << 16) | (h[14] << 8) | h[15];
            ushort serializer = UInt16(h, 16), annotations = UInt16(h, 18);
            if (version != ProtocolVersion)
                throw new PyroException("invalid protocol version: " + version);
            if ((expected != 0 && type != expected) || (expected == 0 && type != MsgConnectOk && type != MsgConnectFail))
                throw new PyroException("invalid message type received: " + type);
            if (replySeq != seq)
                throw new PyroException("invalid message sequence: " + replySeq + ", expected " + seq);
            if (serializer != SerpentId)
                throw new PyroException("unsupported serializer in reply: " + serializer);
            ReadExactly(annotations);
            return ReadExactly(length);
        }

        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new IOException("connection closed by the Pyro daemon");
                read += n;
            }
            return buffer;
        }

        static PyroException RemoteError(object error)
        {
            if (error is IDictionary d && d.Contains("__exception__"))
            {
                var args = d["args"] as object[] ?? new object[0];
                return new PyroException(d["__class__"] + ": " + string.Join(", ", args.Select(a => a?.ToString())));
            }
            return new PyroException("remote exception: " + error);
        }

        static void WriteUInt16(Stream s, ushort v) { s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static ushort UInt16(byte[] b, int i) => (ushort)((b[i] << 8) | b[i + 1]);

        void Close()
        {
            client?.Close();
            client = null;
            stream = null;
            seq = 0;
        }
    }
}
