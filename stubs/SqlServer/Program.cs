// SQL Server の代替（スタブ）: 127.0.0.1:1433 で TDS 7.4 を話し、受けた SQL を MariaDB へ渡す。
// 使い方: SqlServer <CreateDatabase.sql>  （空のデータベースにはこのスクリプトを読み込む）
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new TdsSession(client, args[0]).Run()) { IsBackground = true }.Start();
}

/// <summary>
/// 1 本の TDS 接続。ログインしたデータベースへの MariaDB 接続を 1 本持つ。
/// </summary>
class TdsSession
{
    static readonly string MariaDb = Environment.GetEnvironmentVariable("MARIADB_CONNECTION")
        ?? "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;AllowUserVariables=true";
    static readonly object SchemaLock = new object();
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    // Latin1_General_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string schemaPath;
    MySqlConnection db;
    MemoryStream outBuf = new MemoryStream();
    BinaryWriter w;
    byte packetId;

    public TdsSession(TcpClient client, string schemaPath)
    {
        this.client = client;
        this.stream = client.GetStream();
        this.schemaPath = schemaPath;
        w = new BinaryWriter(outBuf);
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] data = ReadMessage(out byte type);
                switch (type)
                {
                    // Every request is answered synchronously, so an attention (0x06) only gets
                    // its acknowledging DONE; SQL Server would also cancel a running request.
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(data); break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: Transaction(data); break;
                    case 0x06: Done(0xFD, 0x0020, 0); break;
                    default: throw new InvalidDataException("TDS packet type " + type);
                }
                Flush();
            }
        }
        catch (Exception ex) when (ex is IOException || ex is EndOfStreamException || ex is SocketException)
        {
        }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    #region パケット

    byte[] ReadMessage(out byte type)
    {
        var message = new MemoryStream();
        byte status;
        do
        {
            byte[] header = ReadExact(8);
            type = header[0];
            status = header[1];
            message.Write(ReadExact((header[2] << 8 | header[3]) - 8));
        } while ((status & 0x01) == 0);
        return message.ToArray();
    }

    byte[] ReadExact(int count)
    {
        byte[] buf = new byte[count];
        stream.ReadExactly(buf);
        return buf;
    }

    void Flush()
    {
        byte[] data = outBuf.ToArray();
        // Responses are always cut into packets of at most 4088 data bytes plus the 8-byte header,
        // whatever packet size the client asked for at login. The pos == 0 test still sends one
        // packet for an empty response.
        for (int pos = 0; pos == 0 || pos < data.Length; pos += 4088)
        {
            int len = Math.Min(4088, data.Length - pos);
            bool last = pos + len >= data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, packetId++, 0 });
            stream.Write(data, pos, len);
        }
        outBuf.SetLength(0);
    }

    #endregion

    #region ログイン

    void PreLogin()
    {
        // VERSION, ENCRYPTION(非対応), INSTOPT, MARS
        w.Write(new byte[] {
            0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
            15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
    }

    void Login(byte[] login)
    {
        // Only the database name is taken from the login record. User name and password are never
        // checked, unlike SQL Server.
        string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
        try
        {
            db = new MySqlConnection(MariaDb);
            db.Open();
            // An unknown or table-less database is created and loaded from the schema script at
            // first login, where SQL Server would refuse the login.
            PrepareDatabase(database);
            db.ChangeDatabase(database);
            new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')", db).ExecuteNonQuery();
        }
        catch (MySqlException ex)
        {
            // MariaDB's own error number and message go to the client as they are, not SQL
            // Server's numbers.
            Error(ex.Number, ex.Message, 14);
            Done(0xFD, 0x0002, 0);
            return;
        }
        // ENVCHANGE: データベース、照合順序
        byte[] name = Encoding.Unicode.GetBytes(database);
        w.Write((byte)0xE3); w.Write((ushort)(3 + name.Length * 2)); w.Write((byte)1);
        w.Write((byte)database.Length); w.Write(name); w.Write((byte)database.Length); w.Write(name);
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
        // LOGINACK: TDS 7.4
        byte[] prog = Encoding.Unicode.GetBytes("SQL Server");
        w.Write((byte)0xAD); w.Write((ushort)(10 + prog.Length)); w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write((byte)(prog.Length / 2)); w.Write(prog);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(0xFD, 0, 0);
    }

    /// <summary>
    /// データベースが空なら作成し、スキーマのスクリプトを GO ごとに実行する。
    /// </summary>
    void PrepareDatabase(string database)
    {
        lock (SchemaLock)
        {
            var count = new MySqlCommand("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = @db", db);
            count.Parameters.AddWithValue("@db", database);
            if (Convert.ToInt64(count.ExecuteScalar()) > 0)
            {
                return;
            }
            new MySqlCommand("CREATE DATABASE IF NOT EXISTS `" + database.Replace("`", "``") + "` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci", db).ExecuteNonQuery();
            db.ChangeDatabase(database);
            foreach (string batch in Regex.Split(File.ReadAllText(schemaPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim() != "")
                {
                    new MySqlCommand(Translate(batch), db).ExecuteNonQuery();
                }
            }
        }
    }

    #endregion

    #region 要求

    void Batch(byte[] data)
    {
        int headers = BitConverter.ToInt32(data, 0);
        string sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
        try
        {
            long affected = Results(new MySqlCommand(Translate(sql), db), 0xFD);
            Done(0xFD, (ushort)(affected >= 0 ? 0x10 : 0), Math.Max(affected, 0));
        }
        catch (Exception ex) when (ex is MySqlException || ex is InvalidDataException)
        {
            Error(ex);
            Done(0xFD, 0x0002, 0);
        }
    }

    void Rpc(byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data));
        r.ReadBytes(r.ReadInt32() - 4);
        ushort nameLength = r.ReadUInt16();
        // Among the well-known procedure ids, only 10 is recognized; any other id becomes "?", and
        // that name then fails in MariaDB.
        string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var parameters = new List<(string Name, object Value, bool Supplied)>();
        int returnValue = 0;
        try
        {
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)).TrimStart('@');
                byte status = r.ReadByte();
                parameters.Add((name, ReadValue(r), (status & 0x02) == 0));
            }
            // A parameter sent as "use the default" is always rejected, because translated
            // procedures have no defaults. SQL Server rejects it only when the procedure declares
            // none.
            var missing = parameters.FirstOrDefault(p => !p.Supplied);
            if (missing.Name != null)
            {
                throw new InvalidDataException(string.Format("Procedure or function '{0}' expects parameter '@{1}', which was not supplied.", proc, missing.Name));
            }
            MySqlCommand cmd;
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                cmd = new MySqlCommand(Translate((string)parameters[0].Value), db);
                // The first value is the statement and the second its declaration string, which is
                // dropped. MariaDB types come from the values alone.
                foreach (var p in parameters.Skip(2))
                {
                    cmd.Parameters.AddWithValue("@" + p.Name, p.Value);
                }
                cmd.Prepare();
            }
            else
            {
                cmd = new MySqlCommand(Translate(proc), db) { CommandType = System.Data.CommandType.StoredProcedure };
                foreach (var p in parameters)
                {
                    cmd.Parameters.AddWithValue("_" + p.Name, p.Value);
                }
                // RETURN becomes SET _return in Translate, and this OUT parameter carries that
                // value back as the RPC return status.
                cmd.Parameters.Add(new MySqlParameter("_return", MySqlDbType.Int32) { Direction = System.Data.ParameterDirection.Output });
            }
            long affected = Results(cmd, 0xFF);
            if (affected >= 0)
            {
                Done(0xFF, 0x11, affected);
            }
            if (cmd.CommandType == System.Data.CommandType.StoredProcedure && cmd.Parameters["_return"].Value is int value)
            {
                returnValue = value;
            }
        }
        catch (Exception ex) when (ex is MySqlException || ex is InvalidDataException)
        {
            Error(ex);
            Done(0xFE, 0x0002, 0);
            return;
        }
        w.Write((byte)0x79); w.Write(returnValue);
        Done(0xFE, 0, 0);
    }

    /// <summary>
    /// トランザクション管理要求（5: 開始、7: コミット、8: ロールバック）を MariaDB の接続で行う。
    /// </summary>
    void Transaction(byte[] data)
    {
        ushort request = BitConverter.ToUInt16(data, BitConverter.ToInt32(data, 0));
        string sql = request == 5 ? "START TRANSACTION" : request == 7 ? "COMMIT" : request == 8 ? "ROLLBACK"
            : throw new InvalidDataException("TM request " + request);
        new MySqlCommand(sql, db).ExecuteNonQuery();
        // ENVCHANGE 8/9/10: 開始なら新しい値、終了なら古い値がトランザクション記述子
        byte[] descriptor = BitConverter.GetBytes(1L), none = new byte[0];
        byte[] newValue = request == 5 ? descriptor : none, oldValue = request == 5 ? none : descriptor;
        // The descriptor is always 1 and no nesting count is kept. A second begin runs START
        // TRANSACTION again, which in MariaDB implicitly commits the open transaction.
        w.Write((byte)0xE3); w.Write((ushort)11); w.Write((byte)(request == 5 ? 8 : request + 2));
        w.Write((byte)newValue.Length); w.Write(newValue); w.Write((byte)oldValue.Length); w.Write(oldValue);
        Done(0xFD, 0, 0);
    }

    /// <summary>
    /// RPC パラメーター 1 つの型情報と値を読む。
    /// </summary>
    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: // INTN
            case 0x6D: // FLTN
            case 0x68: // BITN
            case 0x6F: // DATETIMN
                r.ReadByte();
                int len = r.ReadByte();
                if (len == 0) return DBNull.Value;
                byte[] b = r.ReadBytes(len);
                if (type == 0x68) return b[0] != 0;
                if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                if (type == 0x6F) return len == 4
                    ? Epoch.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : Epoch.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0);
                return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b) : len == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
            case 0xE7: // NVARCHAR
                ushort max = r.ReadUInt16();
                r.ReadBytes(5);
                if (max != 0xFFFF)
                {
                    ushort size = r.ReadUInt16();
                    return size == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(size));
                }
                if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                var text = new MemoryStream();
                for (int chunk; (chunk = r.ReadInt32()) != 0;) text.Write(r.ReadBytes(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            default:
                throw new InvalidDataException("parameter type 0x" + type.ToString("X2") + " is not supported");
        }
    }

    #endregion

    #region 応答

    /// <summary>
    /// コマンドを実行し、結果セットごとに COLMETADATA、ROW、DONE を書く。更新件数を返す。
    /// </summary>
    long Results(MySqlCommand cmd, byte doneToken)
    {
        using (var r = cmd.ExecuteReader())
        {
            do
            {
                if (r.FieldCount == 0) continue;
                w.Write((byte)0x81); w.Write((ushort)r.FieldCount);
                var types = new Type[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++)
                {
                    types[i] = r.GetFieldType(i);
                    w.Write(0); w.Write((ushort)1);
                    // decimal is sent as an 8-byte float, and every type not listed is sent as
                    // nvarchar(max) text, booleans included.
                    if (types[i] == typeof(int) || types[i] == typeof(long)) { w.Write((byte)0x26); w.Write((byte)(types[i] == typeof(int) ? 4 : 8)); }
                    else if (types[i] == typeof(double) || types[i] == typeof(float) || types[i] == typeof(decimal)) { w.Write((byte)0x6D); w.Write((byte)8); }
                    else if (types[i] == typeof(DateTime)) { w.Write((byte)0x6F); w.Write((byte)8); }
                    else { types[i] = typeof(string); w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); }
                    w.Write((byte)r.GetName(i).Length); w.Write(Encoding.Unicode.GetBytes(r.GetName(i)));
                }
                long rows = 0;
                for (; r.Read(); rows++)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        bool isNull = r.IsDBNull(i);
                        if (types[i] == typeof(string))
                        {
                            if (isNull) { w.Write(ulong.MaxValue); continue; }
                            byte[] s = Encoding.Unicode.GetBytes(Convert.ToString(r.GetValue(i)));
                            w.Write((ulong)s.Length);
                            if (s.Length > 0) { w.Write(s.Length); w.Write(s); }
                            w.Write(0);
                        }
                        else if (isNull) w.Write((byte)0);
                        else if (types[i] == typeof(int)) { w.Write((byte)4); w.Write(r.GetInt32(i)); }
                        else if (types[i] == typeof(long)) { w.Write((byte)8); w.Write(r.GetInt64(i)); }
                        else if (types[i] == typeof(DateTime))
                        {
                            DateTime d = r.GetDateTime(i);
                            // The time part goes out in 1/300-second ticks, rounded. For example,
                            // 9:30 is 34,200,000 ms × 0.3 = 10,260,000 ticks.
                            w.Write((byte)8); w.Write((d.Date - Epoch).Days); w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                        }
                        else { w.Write((byte)8); w.Write(Convert.ToDouble(r.GetValue(i))); }
                    }
                }
                Done(doneToken, 0x11, rows, 0xC1);
            } while (r.NextResult());
            return r.RecordsAffected;
        }
    }

    void Done(byte token, ushort status, long count, ushort command = 0)
    {
        w.Write(token); w.Write(status); w.Write(command); w.Write(count);
    }

    void Error(Exception ex)
    {
        // Any InvalidDataException is reported under the single number 201 with severity 16,
        // whatever its cause.
        Error(ex is MySqlException m ? m.Number : 201, ex.Message, 16);
    }

    void Error(int number, string message, byte severity)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
        w.Write(number); w.Write((byte)1); w.Write(severity);
        w.Write((ushort)message.Length); w.Write(text);
        w.Write((byte)0); w.Write((byte)0); w.Write(1);
    }

    #endregion

    #region T-SQL の変換

    /// <summary>
    /// このプロジェクトの T-SQL が使うものだけを MariaDB の SQL に直す:
    /// [名前]、ISNULL(a, b)、GETDATE()、CREATE PROCEDURE name @p type, … AS … と RETURN expr。文字列リテラルはそのまま。
    /// </summary>
    static string Translate(string sql)
    {
        var proc = Regex.Match(sql, @"^\s*CREATE\s+PROCEDURE\s+(\S+)(.*?)\s+AS\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (!proc.Success)
        {
            return Translate(sql, false);
        }
        string parameters = Regex.Replace(proc.Groups[2].Value, @"@(\w+)", "IN _$1").Trim();
        return string.Format("CREATE PROCEDURE {0}({1}OUT _return INT) BEGIN {2} END",
            Translate(proc.Groups[1].Value, false), parameters == "" ? "" : parameters + ", ", Translate(proc.Groups[3].Value, true));
    }

    static string Translate(string sql, bool inProcedure)
    {
        // Literals are matched first and returned unchanged. Outside a procedure, @names are left
        // for MySqlConnector. Inside a procedure, RETURN becomes an assignment that does not leave
        // the procedure, unlike T-SQL's RETURN.
        return Regex.Replace(sql, @"'(?:[^']|'')*'|\[([^\]]*)\]|\b(ISNULL|GETDATE)\s*\(|\bRETURN\b|@(\w+)", m =>
            m.Groups[1].Success ? "`" + m.Groups[1].Value + "`"
            : m.Groups[2].Success ? (m.Groups[2].Value.Equals("ISNULL", StringComparison.OrdinalIgnoreCase) ? "IFNULL(" : "NOW(")
            : !inProcedure || m.Value[0] == '\'' ? m.Value
            : m.Groups[3].Success ? "_" + m.Groups[3].Value
            : "SET _return =", RegexOptions.IgnoreCase);
    }

    #endregion
}
