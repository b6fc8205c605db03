// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1:1433 that hands every call on to PostgreSQL.
// The login's user, password and database are PostgreSQL's; a stored-procedure call (an RPC by name, or
// "EXEC name @a" through sp_executesql) runs the PostgreSQL function of that name with the parameters by name.
// Only what SearchPlus sends is understood. PostgreSQL's host is the setting PGHOST, 127.0.0.1 by default.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Tds.Serve(client));
}

static class Tds
{
    const int PacketSize = 4096;

    public static void Serve(TcpClient client)
    {
        using var stream = client.GetStream();
        NpgsqlConnection? pg = null;
        try
        {
            while (true)
            {
                var (type, data) = Read(stream);
                var reply = new BinaryWriter(new MemoryStream());
                if (type == 18)
                    // PRELOGIN: version 16.0, encryption NOT_SUP.
                    reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                else if (type == 16)
                    pg = Login(data, reply);
                else if (type == 3 && pg != null)
                    Rpc(pg, data, reply);
                else
                    Error(reply, "Only stored-procedure calls are supported.", 0xFD);
                Write(stream, ((MemoryStream)reply.BaseStream).ToArray());
                if (type == 16 && pg == null) return;
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        finally { pg?.Dispose(); client.Dispose(); }
    }

    static (byte, byte[]) Read(Stream stream)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 1) == 0);
        return (header[0], message.ToArray());
    }

    static void Write(Stream stream, byte[] message)
    {
        for (int at = 0; at == 0 || at < message.Length; at += PacketSize - 8)
        {
            int length = Math.Min(PacketSize - 8, message.Length - at);
            bool last = at + length == message.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
            stream.Write(message, at, length);
        }
    }

    static string Field(byte[] login, int offset, bool password = false)
    {
        int at = BitConverter.ToUInt16(login, offset), chars = BitConverter.ToUInt16(login, offset + 2);
        byte[] text = login.AsSpan(at, chars * 2).ToArray();
        if (password)
            for (int i = 0; i < text.Length; i++)
            {
                int b = text[i] ^ 0xA5;
                text[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
        return Encoding.Unicode.GetString(text);
    }

    static NpgsqlConnection? Login(byte[] login, BinaryWriter reply)
    {
        var pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
        {
            Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1",
            Username = Field(login, 40),
            Password = Field(login, 44, true),
            Database = Field(login, 68)
        }.ConnectionString);
        try
        {
            pg.Open();
        }
        catch (Exception e)
        {
            pg.Dispose();
            Error(reply, Message(e), 0xFD, 18456);
            return null;
        }
        byte[] name = Encoding.Unicode.GetBytes("SearchPlus SQL Server stand-in");
        reply.Write((byte)0xAD);
        reply.Write((short)(10 + name.Length));
        reply.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
        reply.Write(name);
        reply.Write(new byte[] { 16, 0, 0, 0 });
        byte[] size = Encoding.Unicode.GetBytes(PacketSize.ToString());
        reply.Write((byte)0xE3);
        reply.Write((short)(3 + 2 * size.Length));
        reply.Write((byte)4);
        for (int i = 0; i < 2; i++) { reply.Write((byte)(size.Length / 2)); reply.Write(size); }
        // SQL collation Latin1_General_CI_AS: the client needs it before its first command with parameters.
        reply.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
        Done(reply, 0xFD, 0, 0);
        return pg;
    }

    static void Rpc(NpgsqlConnection pg, byte[] data, BinaryWriter reply)
    {
        var r = new BinaryReader(new MemoryStream(data));
        r.BaseStream.Position = r.ReadInt32();
        int nameLength = r.ReadUInt16();
        string name = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var parameters = new List<(string Name, object? Value)>();
        while (r.BaseStream.Position < data.Length)
            parameters.Add((Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)), ReadValue(r)));
        if (name == "#10")
        {
            // sp_executesql: the statement, its declarations, then the values of its variables.
            Match exec = Regex.Match((string)parameters[0].Value!, @"^\s*EXEC(?:UTE)?\s+([\w.]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!exec.Success)
            {
                Error(reply, "Only EXEC of a stored procedure is supported.", 0xFE);
                return;
            }
            name = exec.Groups[1].Value;
            parameters = Regex.Matches(exec.Groups[2].Value, @"@\w+")
                .Select(v => parameters.First(p => string.Equals(p.Name, v.Value, StringComparison.OrdinalIgnoreCase))).ToList();
        }
        string arguments = string.Join(", ", parameters.Select((p, i) => Quote(p.Name.TrimStart('@')) + " => $" + (i + 1)));
        using var command = new NpgsqlCommand("SELECT * FROM " + Quote(name) + "(" + arguments + ")", pg);
        foreach (var p in parameters)
            command.Parameters.Add(new NpgsqlParameter { Value = p.Value ?? DBNull.Value });
        try
        {
            using var reader = command.ExecuteReader();
            if (!(reader.FieldCount == 1 && reader.GetDataTypeName(0) == "void"))
                Rows(reader, reply);
        }
        catch (NpgsqlException e)
        {
            Error(reply, Message(e), 0xFE);
            return;
        }
        reply.Write((byte)0x79);
        reply.Write(0);
        Done(reply, 0xFE, 0, 0);
    }

    static string Message(Exception e) => (e as PostgresException)?.MessageText ?? e.Message;

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    static object? ReadValue(BinaryReader r)
    {
        r.ReadByte();
        byte type = r.ReadByte();
        if (type == 0xE7 || type == 0xEF)
        {
            r.ReadBytes(7);
            int length = r.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
        r.ReadByte();
        byte[] value = r.ReadBytes(r.ReadByte());
        if (value.Length == 0) return null;
        return type switch
        {
            0x24 => new Guid(value),
            0x68 => value[0] != 0,
            0x26 when value.Length == 8 => BitConverter.ToInt64(value),
            0x26 when value.Length == 4 => BitConverter.ToInt32(value),
            0x26 when value.Length == 2 => BitConverter.ToInt16(value),
            0x26 => value[0],
            _ => throw new NotSupportedException("TDS type " + type)
        };
    }

    static void Rows(NpgsqlDataReader reader, BinaryWriter reply)
    {
        // Integers go as INTN, everything else as NVARCHAR(4000).
        var sizes = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetFieldType(i) == typeof(long) ? 8 : reader.GetFieldType(i) == typeof(int) ? 4 : 0).ToArray();
        reply.Write((byte)0x81);
        reply.Write((short)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            reply.Write(0);
            reply.Write((short)1);
            if (sizes[i] > 0) reply.Write(new byte[] { 0x26, (byte)sizes[i] });
            else reply.Write(new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
            reply.Write((byte)reader.GetName(i).Length);
            reply.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
        }
        long count = 0;
        for (; reader.Read(); count++)
        {
            reply.Write((byte)0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                bool isNull = reader.IsDBNull(i);
                if (sizes[i] > 0)
                {
                    reply.Write((byte)(isNull ? 0 : sizes[i]));
                    if (!isNull) reply.Write(BitConverter.GetBytes(Convert.ToInt64(reader.GetValue(i))), 0, sizes[i]);
                }
                else if (isNull) reply.Write((ushort)0xFFFF);
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(reader.GetValue(i).ToString()!);
                    reply.Write((ushort)text.Length);
                    reply.Write(text);
                }
            }
        }
        Done(reply, 0xFF, 0x10, count);
    }

    static void Error(BinaryWriter reply, string message, byte done, int number = 50000)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        reply.Write((byte)0xAA);
        reply.Write((short)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
        reply.Write(number);
        reply.Write(new byte[] { 1, 16 });
        reply.Write((short)message.Length);
        reply.Write(text);
        reply.Write(new byte[] { 0, 0 });
        reply.Write(1);
        Done(reply, done, 2, 0);
    }

    static void Done(BinaryWriter reply, byte token, short status, long count)
    {
        reply.Write(token);
        reply.Write(status);
        reply.Write((short)0);
        reply.Write(count);
    }
}
