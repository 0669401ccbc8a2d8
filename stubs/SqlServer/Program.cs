// SQL Server stand-in for this project's start and test commands; it is not SQL Server.
// It listens on localhost, speaks only the part of TDS 7.4 that Mono's System.Data.SqlClient uses,
// and hands every statement on to SQLite (Microsoft.Data.Sqlite): one in-memory database per catalog,
// created at start from its T-SQL schema script and kept while the stand-in runs. It rewrites only the
// T-SQL that the project's SQL uses and SQLite lacks (TOP n, OUTPUT INSERTED.X, INT IDENTITY(1,1)).
// Usage: SqlServer <port> <Catalog>=<schema.sql> [<Catalog>=<schema.sql> ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    class Program
    {
        static readonly Dictionary<string, SqliteConnection> Catalogs = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        const string ServerName = "SqlServer";

        static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                string[] catalog = args[i].Split('=', 2);
                SqliteConnection db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                using (SqliteCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = Rewrite(File.ReadAllText(catalog[1]));
                    cmd.ExecuteNonQuery();
                }
                Catalogs[catalog[0]] = db;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on localhost:" + args[0]);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        #region -- TDS --
        static void Serve(TcpClient client)
        {
            SqliteConnection db = null;

            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] message;

                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);

                        if (type == 0x12)
                        {
                            // PRELOGIN: VERSION, ENCRYPTION = not supported, INSTOPT, MARS off
                            w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                                12, 0, 0x0F, 0xA0, 0, 0, 0x02, 0x00, 0x00 });
                        }
                        else if (type == 0x10)
                        {
                            // LOGIN7: the catalog is in the database field
                            string catalog = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);

                            if (Catalogs.TryGetValue(catalog, out db))
                            {
                                EnvChange(w, 1, Encoding.Unicode.GetBytes(catalog), true);
                                EnvChange(w, 7, Collation, false);
                                w.Write((byte)0xAD);
                                // The LOGINACK always reports TDS 7.4 and a fixed server version,
                                // whatever the LOGIN7 asked for; SQL Server answers with the
                                // version it settles on.
                                w.Write((ushort)(1 + 4 + 1 + 2 * ServerName.Length + 4));
                                w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                                BVarChar(w, ServerName);
                                w.Write(new byte[] { 12, 0, 0x0F, 0xA0 });
                                Done(w, 0xFD, 0, 0, 0);
                            }
                            else
                            {
                                Error(w, 4060, "Cannot open database \"" + catalog + "\" requested by the login.");
                                Done(w, 0xFD, 0x02, 0, 0);
                            }
                        }
                        else if (type == 0x01)
                        {
                            // SQL batch: ALL_HEADERS, then the text
                            int headers = BitConverter.ToInt32(message, 0);
                            Execute(db, Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<SqliteParameter>(), w, false);
                        }
                        else if (type == 0x03)
                        {
                            Rpc(db, message, w);
                        }
                        else if (type == 0x06)
                        {
                            // attention
                            Done(w, 0xFD, 0x20, 0, 0);
                        }

                        Send(stream, reply.ToArray());
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;

            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;

                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];

                if (!ReadFully(stream, body, body.Length))
                    return null;

                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);

            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            }

            return true;
        }

        static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;

            do
            {
                // Packets are cut at 4096 bytes; the packet size asked for in LOGIN7 is not read
                // or confirmed, as SQL Server does with an ENVCHANGE.
                int length = Math.Min(4096 - 8, payload.Length - offset);
                bool last = offset + length == payload.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 }, 0, 8);
                stream.Write(payload, offset, length);
                offset += length;
            }
            while (offset < payload.Length);
        }

        /// <summary>
        /// Every RPC runs as sp_executesql, whatever procedure it names: the first value is the
        /// statement, the second (the declarations) is skipped, and only INTN, NVARCHAR and NTEXT
        /// values are read, where SQL Server takes any type.
        /// </summary>
        static void Rpc(SqliteConnection db, byte[] m, BinaryWriter w)
        {
            // ALL_HEADERS, procedure (0xFFFF + id of sp_executesql), option flags, then the parameters
            int p = BitConverter.ToInt32(m, 0);
            int nameLength = BitConverter.ToUInt16(m, p);
            p += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;

            List<object> values = new List<object>();
            List<SqliteParameter> parameters = new List<SqliteParameter>();

            while (p < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                byte type = m[p++];
                object value;

                if (type == 0x26)
                {
                    // INTN: max length, length, value
                    int length = m[p + 1];
                    value = length == 0 ? DBNull.Value : length == 8 ? BitConverter.ToInt64(m, p + 2) : (object)BitConverter.ToInt32(m, p + 2);
                    p += 2 + length;
                }
                else if (type == 0xE7)
                {
                    // NVARCHAR: max length, collation, length, UTF-16
                    int length = BitConverter.ToUInt16(m, p + 7);
                    value = length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(m, p + 9, length);
                    p += 9 + (length == 0xFFFF ? 0 : length);
                }
                else if (type == 0x63)
                {
                    // NTEXT: max length, collation, length, UTF-16
                    int length = BitConverter.ToInt32(m, p + 9);
                    value = length == -1 ? DBNull.Value : Encoding.Unicode.GetString(m, p + 13, length);
                    p += 13 + Math.Max(length, 0);
                }
                else
                {
                    Error(w, 8016, "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
                    Done(w, 0xFE, 0x02, 0, 0);
                    return;
                }

                values.Add(value);

                // the statement and its declarations come first
                if (values.Count > 2)
                    parameters.Add(new SqliteParameter(name, value));
            }

            Execute(db, (string)values[0], parameters, w, true);
        }

        static void Execute(SqliteConnection db, string sql, List<SqliteParameter> parameters, BinaryWriter w, bool rpc)
        {
            // All sessions on a catalog share one SQLite connection and its transaction state, one
            // statement at a time, unlike SQL Server's separate sessions.
            lock (db)
            {
                long start = w.BaseStream.Position;

                try
                {
                    int affected;

                    using (SqliteCommand cmd = db.CreateCommand())
                    {
                        cmd.CommandText = Rewrite(sql);
                        cmd.Parameters.AddRange(parameters);

                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                    Result(reader, w, rpc);
                            }
                            while (reader.NextResult());

                            affected = reader.RecordsAffected;
                        }
                    }

                    if (rpc)
                    {
                        // RETURNSTATUS 0
                        w.Write((byte)0x79);
                        w.Write(0);
                    }

                    Done(w, rpc ? (byte)0xFE : (byte)0xFD, affected >= 0 ? 0x10 : 0, 0xC3, affected);
                }
                catch (SqliteException e)
                {
                    // On failure the whole reply so far is dropped, earlier result sets included,
                    // and the number is SQLite's code plus 50000, not a SQL Server error number.
                    w.BaseStream.SetLength(start);
                    Error(w, 50000 + e.SqliteErrorCode, e.Message);
                    Done(w, rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                }
            }
        }

        static void Result(SqliteDataReader reader, BinaryWriter w, bool rpc)
        {
            bool any = reader.Read();
            int count = 0;

            // COLMETADATA: the declared type of the column, else that of its first value
            char[] types = new char[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);

            for (int i = 0; i < reader.FieldCount; i++)
            {
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                // Every column goes out as int, float or nvarchar(4000) by substrings of its
                // declared type, so BIGINT counts as int and DECIMAL as nvarchar.
                types[i] = declared.Contains("INT") ? 'i' : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") ? 'f' : 's';
                w.Write(0);
                w.Write((ushort)0x0001);

                if (types[i] == 'i')
                    w.Write(new byte[] { 0x26, 4 });
                else if (types[i] == 'f')
                    w.Write(new byte[] { 0x6D, 8 });
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }

                BVarChar(w, reader.GetName(i));
            }

            for (; any; any = reader.Read(), count++)
            {
                w.Write((byte)0xD1);

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    object value = reader.GetValue(i);

                    if (value is DBNull)
                        w.Write(types[i] == 's' ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    else if (types[i] == 'i')
                    {
                        w.Write((byte)4);
                        w.Write(Convert.ToInt32(value));
                    }
                    else if (types[i] == 'f')
                    {
                        w.Write((byte)8);
                        w.Write(Convert.ToDouble(value));
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                }
            }

            // DONE (DONEINPROC in an RPC) with more to come, row count of a SELECT
            Done(w, rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, count);
        }

        static void Done(BinaryWriter w, byte token, int status, int command, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(Math.Max(count, 0));
        }

        static void Error(BinaryWriter w, int number, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 2 * ServerName.Length + 1 + 4));
            w.Write(number);
            w.Write(new byte[] { 1, 16 });
            w.Write((ushort)message.Length);
            w.Write(text);
            BVarChar(w, ServerName);
            w.Write((byte)0);
            w.Write(1);
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] value, bool unicode)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + value.Length + 1));
            w.Write(type);
            w.Write((byte)(unicode ? value.Length / 2 : value.Length));
            w.Write(value);
            w.Write((byte)0);
        }

        static void BVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }
        #endregion

        #region -- T-SQL --
        static string Rewrite(string sql)
        {
            // Only the first TOP and first OUTPUT INSERTED are rewritten, each moved to the end:
            // SELECT TOP 5 ID FROM T; becomes SELECT ID FROM T LIMIT 5.
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);

            Match top = Regex.Match(sql, @"\bTOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;

            Match output = Regex.Match(sql, @"\s+OUTPUT\s+INSERTED\.(\w+)", RegexOptions.IgnoreCase);
            if (output.Success)
                sql = sql.Remove(output.Index, output.Length).TrimEnd().TrimEnd(';') + " RETURNING " + output.Groups[1].Value;

            return sql;
        }
        #endregion
    }
}
