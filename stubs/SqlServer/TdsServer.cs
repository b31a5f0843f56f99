// Stands in for Microsoft SQL Server: the TDS 7.4 side that System.Data.SqlClient talks to
// (prelogin, login, SQL batches and RPCs), answered from Database (shared/tds.md has the wire facts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace SqlServer
{
    /// <summary>A parameter of an RPC request.</summary>
    public sealed class Param
    {
        public string Name;
        public bool IsOutput;
        public object Value;
    }

    public sealed class TdsServer
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly TcpListener listener;
        readonly Database database;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        TdsServer(TcpListener listener, Database database)
        {
            this.listener = listener;
            this.database = database;
        }

        /// <summary>Builds a fresh database in the file and serves it on 127.0.0.1 at the port.</summary>
        public static TdsServer Start(int port, string databaseFile)
        {
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Backend.sql"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            TdsServer server = new TdsServer(listener, new Database(databaseFile, schema));
            new Thread(server.Accept) { IsBackground = true }.Start();
            return server;
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        byte[] answer;
                        switch (type)
                        {
                            case 0x12: answer = PreloginAnswer(); break;
                            // Any login packet gets a success answer without its user name,
                            // password or database name being read, and the same database is
                            // always reported. SQL Server checks the credentials and answers a bad
                            // login with an error instead.
                            case 0x10: answer = LoginAnswer(); break;
                            case 0x01: answer = Batch(message); break;
                            case 0x03: answer = Rpc(message); break;
                            // Any other packet type ends the session, including an attention sent
                            // to cancel a running request. SQL Server answers an attention with an
                            // acknowledgement and keeps the connection.
                            default: return;
                        }
                        WriteMessage(stream, answer);
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExact(stream, 8);
                if (header == null)
                {
                    return null;
                }
                type = header[0];
                byte[] body = ReadExact(stream, ((header[2] << 8) | header[3]) - 8);
                if (body == null)
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        static byte[] ReadExact(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        static void WriteMessage(Stream stream, byte[] payload)
        {
            // Replies are always cut into 4096-byte packets, the size announced after login,
            // whatever packet size the client asked for. SQL Server uses the size the client
            // negotiates.
            const int Room = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset < payload.Length || offset == 0; offset += Room)
            {
                int length = Math.Min(Room, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                if (last)
                {
                    break;
                }
            }
            stream.Flush();
        }

        static byte[] PreloginAnswer()
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            byte[][] data = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            MemoryStream head = new MemoryStream();
            MemoryStream body = new MemoryStream();
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                head.WriteByte((byte)i);
                head.WriteByte((byte)(offset >> 8));
                head.WriteByte((byte)offset);
                head.WriteByte((byte)(data[i].Length >> 8));
                head.WriteByte((byte)data[i].Length);
                body.Write(data[i], 0, data[i].Length);
                offset += data[i].Length;
            }
            head.WriteByte(0xFF);
            body.WriteTo(head);
            return head.ToArray();
        }

        static byte[] LoginAnswer()
        {
            Writer w = new Writer();
            w.EnvChange(1, BVarChar("Backend"), BVarChar("master"));
            byte[] collation = new byte[6];
            collation[0] = 5;
            Array.Copy(Collation, 0, collation, 1, 5);
            w.EnvChange(7, collation, new byte[] { 0 });
            byte[] name = BVarChar("SQL Server stand-in");
            w.Byte(0xAD);
            w.UShort(1 + 4 + name.Length + 4);
            w.Byte(0x01);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Bytes(name);
            w.Bytes(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            w.EnvChange(4, BVarChar("4096"), BVarChar("4096"));
            w.Bytes(Done(0xFD, 0, 0, 0));
            return w.ToArray();
        }

        byte[] Batch(byte[] message)
        {
            int allHeaders = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, allHeaders, message.Length - allHeaders);
            Reply reply = database.RunText(sql, new Dictionary<string, object>());
            return Answer(reply, false);
        }

        byte[] Rpc(byte[] message)
        {
            Reader r = new Reader(message);
            r.Position = BitConverter.ToInt32(message, 0);
            int nameLength = r.UShort();
            string name = nameLength == 0xFFFF ? "#" + r.UShort() : r.Chars(nameLength);
            r.UShort();
            List<Param> parameters = new List<Param>();
            while (r.Position < message.Length)
            {
                Param p = new Param();
                p.Name = r.Chars(r.Byte());
                byte status = r.Byte();
                p.IsOutput = (status & 0x01) != 0;
                p.Value = r.TypedValue();
                if ((status & 0x02) != 0)
                {
                    p.Value = null;
                }
                parameters.Add(p);
            }
            Reply reply;
            if (name == "#10")
            {
                // sp_executesql: the statement, the declarations, then the named values
                Dictionary<string, object> args = new Dictionary<string, object>();
                for (int i = 2; i < parameters.Count; i++)
                {
                    args[parameters[i].Name] = parameters[i].Value;
                }
                reply = database.RunText((string)parameters[0].Value, args);
            }
            else
            {
                reply = database.RunProcedure(name, parameters);
            }
            return Answer(reply, true);
        }

        static byte[] Answer(Reply reply, bool rpc)
        {
            Writer w = new Writer();
            byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;
            foreach (ResultSet set in reply.Sets)
            {
                w.ResultSet(set);
                w.Bytes(Done(doneToken, 0x11, 0xC1, set.Rows.Count));
            }
            if (reply.Error != null)
            {
                w.Error(reply.Error);
                w.Bytes(Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0));
                return w.ToArray();
            }
            if (reply.Rows >= 0)
            {
                w.Bytes(Done(doneToken, 0x10, 0xC5, reply.Rows));
            }
            if (rpc)
            {
                w.Byte(0x79);
                w.Int(reply.ReturnStatus);
                ushort ordinal = 0;
                foreach (KeyValuePair<string, object> output in reply.Outputs)
                {
                    w.Byte(0xAC);
                    w.UShort(ordinal++);
                    w.Bytes(BVarChar(output.Key));
                    w.Byte(0x01);
                    w.Int(0);
                    w.UShort(0);
                    ColumnType type = ResultSet.TypeOf(output.Value);
                    w.TypeInfo(type);
                    w.Value(type, output.Value);
                }
            }
            w.Bytes(Done(rpc ? (byte)0xFE : (byte)0xFD, 0, 0, 0));
            return w.ToArray();
        }

        static byte[] Done(byte token, ushort status, ushort command, long count)
        {
            Writer w = new Writer();
            w.Byte(token);
            w.UShort(status);
            w.UShort(command);
            w.Bytes(BitConverter.GetBytes(count));
            return w.ToArray();
        }

        static byte[] BVarChar(string text)
        {
            byte[] chars = Encoding.Unicode.GetBytes(text);
            byte[] value = new byte[chars.Length + 1];
            value[0] = (byte)text.Length;
            chars.CopyTo(value, 1);
            return value;
        }

        sealed class Reader
        {
            readonly byte[] data;
            public int Position;

            public Reader(byte[] data)
            {
                this.data = data;
            }

            public byte Byte() { return data[Position++]; }
            public int UShort() { Position += 2; return BitConverter.ToUInt16(data, Position - 2); }

            public byte[] Bytes(int count)
            {
                byte[] value = new byte[count];
                Array.Copy(data, Position, value, 0, count);
                Position += count;
                return value;
            }

            public string Chars(int count) { return Encoding.Unicode.GetString(Bytes(count * 2)); }

            /// <summary>Reads a TYPE_INFO and the value that follows it; NULL comes back as null.</summary>
            public object TypedValue()
            {
                byte type = Byte();
                switch (type)
                {
                    case 0x26: // INTN
                    case 0x68: // BITN
                    case 0x6F: // DATETIMN
                        {
                            Byte();
                            int length = Byte();
                            if (length == 0)
                            {
                                return null;
                            }
                            byte[] v = Bytes(length);
                            if (type == 0x68)
                            {
                                return v[0] != 0;
                            }
                            if (type == 0x6F)
                            {
                                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0))
                                    .AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3));
                            }
                            return BitConverter.ToInt32(v, 0);
                        }
                    case 0x6A: // NUMERICN
                    case 0x6C: // DECIMALN
                        {
                            Byte();
                            Byte();
                            int scale = Byte();
                            int length = Byte();
                            if (length == 0)
                            {
                                return null;
                            }
                            bool positive = Byte() == 1;
                            decimal value = (decimal)new BigInteger(Bytes(length - 1), true) / (decimal)BigInteger.Pow(10, scale);
                            return positive ? value : -value;
                        }
                    case 0xE7: // NVARCHAR
                        {
                            int max = UShort();
                            Bytes(5);
                            Encoding encoding = Encoding.Unicode;
                            if (max != 0xFFFF)
                            {
                                int length = UShort();
                                return length == 0xFFFF ? null : encoding.GetString(Bytes(length));
                            }
                            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
                            if (total == ulong.MaxValue)
                            {
                                return null;
                            }
                            MemoryStream text = new MemoryStream();
                            for (int chunk; (chunk = BitConverter.ToInt32(Bytes(4), 0)) != 0;)
                            {
                                text.Write(Bytes(chunk), 0, chunk);
                            }
                            return encoding.GetString(text.ToArray());
                        }
                    default:
                        // Only the integer, bit, datetime, decimal and nvarchar parameter types
                        // are read, and any other type throws here. SQL Server accepts the full
                        // set of TDS types.
                        throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
                }
            }
        }

        sealed class Writer
        {
            readonly MemoryStream stream = new MemoryStream();

            public byte[] ToArray() { return stream.ToArray(); }
            public void Byte(byte value) { stream.WriteByte(value); }
            public void Bytes(byte[] value) { stream.Write(value, 0, value.Length); }
            public void UShort(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
            public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
            {
                Byte(0xE3);
                UShort(1 + newValue.Length + oldValue.Length);
                Byte(type);
                Bytes(newValue);
                Bytes(oldValue);
            }

            public void Error(string message)
            {
                byte[] text = Encoding.Unicode.GetBytes(message);
                byte[] server = BVarChar("standin");
                Byte(0xAA);
                UShort(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4);
                Int(50000);
                Byte(1);
                Byte(16);
                UShort(message.Length);
                Bytes(text);
                Bytes(server);
                Byte(0);
                Int(1);
            }

            public void TypeInfo(ColumnType type)
            {
                switch (type)
                {
                    case ColumnType.Int: Bytes(new byte[] { 0x26, 0x04 }); break;
                    case ColumnType.Bit: Bytes(new byte[] { 0x68, 0x01 }); break;
                    case ColumnType.DateTime: Bytes(new byte[] { 0x6F, 0x08 }); break;
                    // Decimals are always described with one fixed precision and a scale of two,
                    // and `Value` rounds them to two places to match. SQL Server sends each
                    // column's declared precision and scale.
                    case ColumnType.Decimal: Bytes(new byte[] { 0x6A, 0x11, 0x12, 0x02 }); break;
                    // Every other type, strings included, is described as nvarchar(max) with the
                    // one collation and sent in chunks, so a string column's declared length never
                    // reaches the client, unlike SQL Server.
                    default: Bytes(new byte[] { 0xE7, 0xFF, 0xFF }); Bytes(Collation); break;
                }
            }

            public void ResultSet(ResultSet set)
            {
                Byte(0x81);
                UShort(set.Names.Count);
                for (int i = 0; i < set.Names.Count; i++)
                {
                    Int(0);
                    UShort(0x0009);
                    TypeInfo(set.Types[i]);
                    Bytes(BVarChar(set.Names[i]));
                }
                foreach (object[] row in set.Rows)
                {
                    Byte(0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        Value(set.Types[i], row[i]);
                    }
                }
            }

            /// <summary>Writes a value already converted to the column's CLR type (null for NULL).</summary>
            public void Value(ColumnType type, object value)
            {
                if (value == null && type != ColumnType.NVarChar)
                {
                    Byte(0);
                    return;
                }
                switch (type)
                {
                    case ColumnType.Int:
                        Byte(4);
                        Int((int)value);
                        break;
                    case ColumnType.Bit:
                        Byte(1);
                        Byte((byte)((bool)value ? 1 : 0));
                        break;
                    case ColumnType.DateTime:
                        {
                            DateTime date = (DateTime)value;
                            Byte(8);
                            Int((date.Date - new DateTime(1900, 1, 1)).Days);
                            Bytes(BitConverter.GetBytes((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3)));
                            break;
                        }
                    case ColumnType.Decimal:
                        {
                            decimal number = Math.Round((decimal)value, 2) * 100;
                            byte[] unscaled = new byte[16];
                            new BigInteger(Math.Abs(number)).TryWriteBytes(unscaled, out _, true);
                            Byte(17);
                            Byte((byte)(number < 0 ? 0 : 1));
                            Bytes(unscaled);
                            break;
                        }
                    default:
                        if (value == null)
                        {
                            Bytes(BitConverter.GetBytes(ulong.MaxValue));
                            break;
                        }
                        byte[] text = Encoding.Unicode.GetBytes((string)value);
                        Bytes(BitConverter.GetBytes((ulong)text.Length));
                        if (text.Length > 0)
                        {
                            Int(text.Length);
                            Bytes(text);
                        }
                        Int(0);
                        break;
                }
            }
        }
    }
}
