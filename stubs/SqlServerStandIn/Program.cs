// Stand-in for SQL Server (not the real server): a TDS 7.4 listener on 127.0.0.1 that speaks
// enough of the protocol for System.Data.SqlClient (PRELOGIN without encryption, LOGIN7, SQL
// batches, RPC sp_executesql) and hands every statement to PostgreSQL through Npgsql.
// It translates only the T-SQL that the project sends and PostgreSQL lacks: SELECT TOP n,
// Convert(DateTime, x, style), IsNull(a, b); '+' between strings and DATETIME in DDL come from
// an operator and a domain that it creates in PostgreSQL at start.
// Usage: SqlServerStandIn PORT NPGSQL-CONNECTION-STRING [SCRIPT.sql ...]
// Each script is run through the same translation into the connection string's database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

/// <summary>
/// Pretends to be SQL Server for SqlClient: Main loads the scripts and then gives each accepted
/// socket its own task running Serve. Serve rebuilds one message from its TDS packets, answers it
/// by packet type into a memory buffer and sends the buffer back in packets of at most 4096 bytes.
/// The PostgreSQL connection is opened at login and used for every later batch and RPC on that
/// socket. Prepared is shared by all client tasks and is touched only under its lock. Unlike SQL
/// Server, a TOP count is dropped and a DateTime column becomes text, so results can differ from
/// the real server.
/// </summary>
static class Program
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly HashSet<string> Prepared = new HashSet<string>();
    static string baseConnectionString;

    const string Setup =
        "DO $$ BEGIN CREATE DOMAIN datetime AS timestamp; EXCEPTION WHEN duplicate_object THEN NULL; END $$;" +
        "DO $$ BEGIN CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat); " +
        "EXCEPTION WHEN duplicate_function THEN NULL; END $$;";

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: SqlServerStandIn PORT NPGSQL-CONNECTION-STRING [SCRIPT.sql ...]");
            return 2;
        }
        baseConnectionString = args[1];
        using (NpgsqlConnection pg = Open(null))
        {
            for (int i = 2; i < args.Length; i++)
            {
                using (NpgsqlCommand command = new NpgsqlCommand(Translate(File.ReadAllText(args[i])), pg))
                    command.ExecuteNonQuery();
                Console.WriteLine("loaded " + args[i]);
            }
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client));
        }
    }

    /// <summary>Opens PostgreSQL's database of that name (null: the one the connection string names),
    /// creating the datetime domain and the text + operator there once.</summary>
    static NpgsqlConnection Open(string database)
    {
        NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(baseConnectionString);
        if (!string.IsNullOrEmpty(database)) builder.Database = database;
        bool first;
        lock (Prepared) first = Prepared.Add(builder.Database ?? "");
        if (first)
        {
            using NpgsqlConnection setup = new NpgsqlConnection(builder.ConnectionString);
            setup.Open();
            using NpgsqlCommand command = new NpgsqlCommand(Setup, setup);
            command.ExecuteNonQuery();
        }
        NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString);
        connection.Open();
        return connection;
    }

    /// <summary>Rewrites the T-SQL forms that PostgreSQL lacks.</summary>
    public static string Translate(string sql)
    {
        // Only a TOP at the very start of the whole text is rewritten, unlike SQL Server, which
        // also accepts TOP in subqueries, after DISTINCT and as TOP (n).
        sql = Regex.Replace(sql, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*?)[\s;]*$", "$1$3 LIMIT $2",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // The style number is dropped, unlike SQL Server's CONVERT, which reads the string by that
        // style; here PostgreSQL's own date parsing decides.
        sql = Regex.Replace(sql, @"\bConvert\s*\(\s*DateTime\s*,\s*([^,()]+?)\s*,\s*\d+\s*\)", "CAST($1 AS DateTime)",
            RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bIsNull\s*\(", "COALESCE(", RegexOptions.IgnoreCase);
    }

    static void Serve(TcpClient client)
    {
        NpgsqlConnection pg = null;
        try
        {
            using NetworkStream stream = client.GetStream();
            while (true)
            {
                byte type;
                byte[] payload = ReadMessage(stream, out type);
                if (payload == null) break;
                MemoryStream reply = new MemoryStream();
                BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10:
                        // Only the database name is taken from LOGIN7: user and password are
                        // ignored and any login succeeds, unlike SQL Server, which checks them;
                        // PostgreSQL is reached with the connection string's own credentials.
                        string database = LoginDatabase(payload);
                        pg = Open(database);
                        Login(w, pg.Database);
                        break;
                    case 0x01:
                        int headers = BitConverter.ToInt32(payload, 0);
                        Execute(w, pg, Encoding.Unicode.GetString(payload, headers, payload.Length - headers), null, false);
                        break;
                    case 0x03: Rpc(w, pg, payload); break;
                    case 0x06: Done(w, 0xFD, 0x0020, 0, 0); break;
                    default:
                        Error(w, "TDS packet type " + type + " is not supported by the stand-in");
                        Done(w, 0xFD, 0x0002, 0, 0);
                        break;
                }
                WriteMessage(stream, reply.ToArray());
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadExactly(stream, header, 8)) return null;
            type = header[0];
            int length = (header[2] << 8) | header[3];
            byte[] body = new byte[length - 8];
            if (!ReadExactly(stream, body, body.Length)) return null;
            message.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    static bool ReadExactly(Stream stream, byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    static void WriteMessage(Stream stream, byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int chunk = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + chunk >= data.Length;
            int length = chunk + 8;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 }, 0, 8);
            stream.Write(data, offset, chunk);
            offset += chunk;
        } while (offset < data.Length);
        stream.Flush();
    }

    static void PreLogin(BinaryWriter w)
    {
        // VERSION, ENCRYPTION (2: not supported, so no TLS), INSTOPT, THREADID, MARS, terminator.
        byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write((byte)i);
            WriteUInt16BE(w, offset);
            WriteUInt16BE(w, options[i].Length);
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] option in options) w.Write(option);
    }

    static string LoginDatabase(byte[] login)
    {
        int offset = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
        return Encoding.Unicode.GetString(login, offset, length * 2);
    }

    static void Login(BinaryWriter w, string database)
    {
        EnvChange(w, 1, Encoding.Unicode.GetBytes(database), database.Length, new byte[0]);
        EnvChange(w, 7, Collation, Collation.Length, new byte[0]);
        EnvChange(w, 4, Encoding.Unicode.GetBytes("4096"), 4, Encoding.Unicode.GetBytes("4096"));
        byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write((byte)(name.Length / 2));
        w.Write(name);
        w.Write(new byte[] { 11, 0, 0, 0 });
        Done(w, 0xFD, 0, 0, 0);
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, int newLength, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
        w.Write(type);
        w.Write((byte)newLength);
        w.Write(newValue);
        w.Write((byte)(oldValue.Length / 2));
        w.Write(oldValue);
    }

    static void Done(BinaryWriter w, byte token, int status, int command, long count)
    {
        w.Write(token);
        w.Write((ushort)status);
        w.Write((ushort)command);
        w.Write(count);
    }

    static void Error(BinaryWriter w, string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(text);
        w.Write((byte)0);
        w.Write((byte)0);
        w.Write(1);
    }

    /// <summary>RPC: only sp_executesql (procedure id 10, or by name), whose first two parameters
    /// are the statement and the declarations and the rest its values.</summary>
    static void Rpc(BinaryWriter w, NpgsqlConnection pg, byte[] payload)
    {
        BinaryReader r = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
        r.BaseStream.Position = r.ReadInt32();
        ushort nameLength = r.ReadUInt16();
        string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?")
            : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            parameters.Add(new KeyValuePair<string, object>(name.TrimStart('@'), ReadValue(r)));
        }
        // Any other procedure, and an id other than 10, fails here even when it exists, unlike SQL
        // Server, which runs it.
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count < 1)
        {
            Error(w, "Could not find stored procedure '" + procedure + "'.");
            Done(w, 0xFE, 0x0002, 0, 0);
            return;
        }
        Execute(w, pg, (string)parameters[0].Value, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), true);
        w.Write((byte)0x79);
        w.Write(0);
        Done(w, 0xFE, 0, 0, 0);
    }

    /// <summary>Reads one TYPE_INFO and its value: NVARCHAR/VARCHAR (also MAX), INTN, BITN, DATETIMN.</summary>
    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0xE7:
            case 0xA7:
                ushort max = r.ReadUInt16();
                r.ReadBytes(5);
                Encoding encoding = type == 0xE7 ? Encoding.Unicode : Encoding.Latin1;
                if (max != 0xFFFF)
                {
                    ushort length = r.ReadUInt16();
                    return length == 0xFFFF ? null : encoding.GetString(r.ReadBytes(length));
                }
                if (r.ReadUInt64() == ulong.MaxValue) return null;
                MemoryStream text = new MemoryStream();
                for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32()) text.Write(r.ReadBytes((int)chunk));
                return encoding.GetString(text.ToArray());
            case 0x26:
            case 0x68:
            case 0x6F:
                r.ReadByte();
                switch (r.ReadByte())
                {
                    case 0: return null;
                    case 1: return type == 0x68 ? (object)(r.ReadByte() != 0) : r.ReadByte();
                    case 2: return r.ReadInt16();
                    case 4: return r.ReadInt32();
                    default:
                        if (type == 0x26) return r.ReadInt64();
                        int days = r.ReadInt32();
                        uint ticks = r.ReadUInt32();
                        return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
                }
            default:
                throw new NotSupportedException("parameter TDS type 0x" + type.ToString("X2") + " is not supported by the stand-in");
        }
    }

    /// <summary>Runs the statement(s) in PostgreSQL and writes each result set, the row count of
    /// the rest, or the failure as an ERROR token.</summary>
    static void Execute(BinaryWriter w, NpgsqlConnection pg, string sql, List<KeyValuePair<string, object>> parameters, bool inProc)
    {
        byte done = inProc ? (byte)0xFF : (byte)0xFD;
        bool anyResult = false;
        try
        {
            using NpgsqlCommand command = new NpgsqlCommand(Translate(sql), pg);
            foreach (KeyValuePair<string, object> parameter in parameters ?? new List<KeyValuePair<string, object>>())
            {
                NpgsqlParameter p = new NpgsqlParameter(parameter.Key, parameter.Value ?? DBNull.Value);
                if (parameter.Value == null || parameter.Value is string) p.NpgsqlDbType = NpgsqlDbType.Unknown;
                command.Parameters.Add(p);
            }
            using NpgsqlDataReader reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                MemoryStream result = new MemoryStream();
                BinaryWriter rw = new BinaryWriter(result, Encoding.Unicode);
                long rows = WriteResult(rw, reader);
                Done(rw, done, 0x0010 | 0x0001, 0xC1, rows);
                w.Write(result.ToArray());
                anyResult = true;
            } while (reader.NextResult());
            Done(w, done, anyResult && reader.RecordsAffected < 0 ? 0 : 0x0010, 0xC3, Math.Max(0, reader.RecordsAffected));
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is NotSupportedException || ex is FormatException)
        {
            Error(w, ex.Message);
            Done(w, done, 0x0002, 0, 0);
        }
    }

    static long WriteResult(BinaryWriter w, NpgsqlDataReader reader)
    {
        int count = reader.FieldCount;
        Type[] types = new Type[count];
        w.Write((byte)0x81);
        w.Write((ushort)count);
        for (int i = 0; i < count; i++)
        {
            Type type = reader.GetFieldType(i);
            types[i] = type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(bool)
                || type == typeof(DateTime) || type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? type : typeof(string);
            w.Write(0);
            w.Write((ushort)0x0001);
            if (types[i] == typeof(string)) { w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); }
            else if (types[i] == typeof(bool)) { w.Write((byte)0x68); w.Write((byte)1); }
            else if (types[i] == typeof(DateTime)) { w.Write((byte)0x6F); w.Write((byte)8); }
            else if (types[i] == typeof(int) || types[i] == typeof(long) || types[i] == typeof(short))
            { w.Write((byte)0x26); w.Write((byte)(types[i] == typeof(int) ? 4 : types[i] == typeof(long) ? 8 : 2)); }
            else { w.Write((byte)0x6D); w.Write((byte)8); }
            string name = reader.GetName(i);
            w.Write((byte)name.Length);
            w.Write(Encoding.Unicode.GetBytes(name));
        }
        long rows = 0;
        while (reader.Read())
        {
            rows++;
            w.Write((byte)0xD1);
            for (int i = 0; i < count; i++)
            {
                bool isNull = reader.IsDBNull(i);
                if (types[i] == typeof(string))
                {
                    if (isNull) { w.Write(ulong.MaxValue); continue; }
                    object value = reader.GetValue(i);
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ulong)text.Length);
                    if (text.Length > 0) { w.Write((uint)text.Length); w.Write(text); }
                    w.Write(0u);
                }
                else if (isNull) w.Write((byte)0);
                else if (types[i] == typeof(bool)) { w.Write((byte)1); w.Write(reader.GetBoolean(i) ? (byte)1 : (byte)0); }
                else if (types[i] == typeof(DateTime))
                {
                    DateTime value = reader.GetDateTime(i);
                    TimeSpan sinceEpoch = value - new DateTime(1900, 1, 1);
                    w.Write((byte)8);
                    w.Write((int)Math.Floor(sinceEpoch.TotalDays));
                    w.Write((uint)Math.Round(value.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else if (types[i] == typeof(int)) { w.Write((byte)4); w.Write(reader.GetInt32(i)); }
                else if (types[i] == typeof(long)) { w.Write((byte)8); w.Write(reader.GetInt64(i)); }
                else if (types[i] == typeof(short)) { w.Write((byte)2); w.Write(reader.GetInt16(i)); }
                else { w.Write((byte)8); w.Write(Convert.ToDouble(reader.GetValue(i))); }
            }
        }
        return rows;
    }

    static void WriteUInt16BE(BinaryWriter w, int value)
    {
        w.Write((byte)(value >> 8));
        w.Write((byte)value);
    }
}
