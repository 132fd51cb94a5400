// Stand-in for the posttracker API's SQL Server database, as Account/Login.aspx.cs reads it: a TDS
// 7.4 listener on loopback that takes a SQL login without encryption and answers only the Login
// page's query, run through sp_executesql with its @UserName parameter, from the shared Store.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class TdsStub
    {
        public const string LoginQuery = "Select UserName, Password From Users where UserName = @UserName";
        private const byte Prelogin = 0x12, Login7 = 0x10, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
        private const ushort ExecuteSql = 10;
        // LCID 0x0409 with case-insensitive flags, sort id 52: SQL_Latin1_General_CP1_CI_AS.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly Store store;
        private readonly TcpListener listener;

        public TdsStub(Store store, int port)
        {
            this.store = store;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        // Plain SQL batches and any other message type get an error here, where
                        // SQL Server would run them.
                        if (type == Prelogin)
                            WritePreloginReply(reply);
                        else if (type == Login7)
                            WriteLoginReply(reply);
                        else if (type == Rpc)
                            WriteRpcReply(reply, message);
                        else if (type == Attention)
                            WriteDone(reply, 0xFD, 0x0020, 0, 0);
                        else
                            WriteError(reply, "Only the Login page's query is served here.");
                        Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Joins the packets of one message; null when the client has gone.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                var payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            int length = payload.Length + 8;
            var header = new byte[] { Reply, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 };
            stream.Write(header, 0, 8);
            stream.Write(payload, 0, payload.Length);
        }

        /// <summary>
        /// Tells the client that encryption is not supported, so the whole session, login included,
        /// goes unencrypted; SQL Server itself offers at least encryption of the login packet.
        /// </summary>
        private static void WritePreloginReply(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (2: not supported), INSTOPT (0: valid), MARS (0: off), terminator.
            var options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                WriteBigEndian(w, (ushort)offset);
                WriteBigEndian(w, (ushort)options[i].Length);
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (var option in options)
                w.Write(option);
        }

        /// <summary>
        /// Accepts every login without reading the LOGIN7 message, so any user name and password
        /// succeed, whereas SQL Server checks the credentials and refuses a bad login with an
        /// error.
        /// </summary>
        private static void WriteLoginReply(BinaryWriter w)
        {
            // ENVCHANGE database, ENVCHANGE collation, LOGINACK for TDS 7.4, DONE.
            string database = "posttrackerApi2.Models.posttracker_db";
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + database.Length * 2 + 1));
            w.Write((byte)1);
            WriteBVarChar(w, database);
            WriteBVarChar(w, string.Empty);
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + Collation.Length + 1));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            string program = "posttracker stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, program);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            WriteDone(w, 0xFD, 0, 0, 0);
        }

        private void WriteRpcReply(BinaryWriter w, byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.BaseStream.Position = r.ReadUInt32(); // ALL_HEADERS
            ushort nameLength = r.ReadUInt16();
            if (nameLength != 0xFFFF || r.ReadUInt16() != ExecuteSql)
            {
                WriteError(w, "Only sp_executesql is served here.");
                return;
            }
            r.ReadUInt16(); // option flags
            var values = new string[3];
            for (int i = 0; i < values.Length && r.BaseStream.Position < message.Length; i++)
                values[i] = ReadParameter(r);
            // Any statement other than this exact text, spacing and case included, gets error
            // 50000, where SQL Server would run it.
            if (values[0] != LoginQuery)
            {
                WriteError(w, "Only the Login page's query is served here.");
                return;
            }
            StoredUser user;
            // Matches the name ignoring case only; SQL Server's equality under this collation also
            // ignores trailing spaces, so a name with trailing blanks finds the row there but not
            // here.
            lock (store)
                user = store.Users.FirstOrDefault(u => values[2] != null && string.Equals(u.UserName, values[2], StringComparison.OrdinalIgnoreCase));
            // COLMETADATA: UserName and Password as nvarchar(4000).
            w.Write((byte)0x81);
            w.Write((ushort)2);
            foreach (var column in new[] { "UserName", "Password" })
            {
                w.Write(0u);
                w.Write((ushort)0x0001);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
                WriteBVarChar(w, column);
            }
            if (user != null)
            {
                w.Write((byte)0xD1);
                foreach (var value in new[] { user.UserName, user.Password ?? string.Empty })
                {
                    w.Write((ushort)(value.Length * 2));
                    w.Write(Encoding.Unicode.GetBytes(value));
                }
            }
            WriteDone(w, 0xFF, 0x0011, 0xC1, user == null ? 0 : 1);
            w.Write((byte)0x79);
            w.Write(0);
            WriteDone(w, 0xFE, 0, 0xE0, 0);
        }

        /// <summary>
        /// One RPC parameter's value; only nvarchar, as SqlClient sends strings, is read.
        /// </summary>
        private static string ReadParameter(BinaryReader r)
        {
            r.ReadBytes(r.ReadByte() * 2); // name
            r.ReadByte(); // status flags
            if (r.ReadByte() != 0xE7)
                throw new IOException("Only nvarchar parameters are served here.");
            ushort maxLength = r.ReadUInt16();
            r.ReadBytes(5); // collation
            if (maxLength != 0xFFFF)
            {
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            var value = new MemoryStream();
            for (uint chunk; (chunk = r.ReadUInt32()) != 0;)
                value.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
            return Encoding.Unicode.GetString(value.ToArray());
        }

        private static void WriteError(BinaryWriter w, string text)
        {
            string server = "posttracker";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
            WriteBVarChar(w, server);
            WriteBVarChar(w, string.Empty);
            w.Write(1);
            WriteDone(w, 0xFD, 0x0002, 0, 0);
        }

        private static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        private static void WriteBVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        private static void WriteBigEndian(BinaryWriter w, ushort value)
        {
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }
    }
}
