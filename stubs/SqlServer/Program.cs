// Sustituto de SQL Server para este equipo, donde no lo hay: un servidor TDS pequeño que atiende lo que
// manda el SqlClient de Mono (PRELOGIN, LOGIN7, lotes SQL, RPC sp_executesql y transacciones) y pasa cada
// sentencia, reescrita de T-SQL, al PostgreSQL del equipo con el usuario, la contraseña y la base del login.
// Uso: SqlServer [puerto=1433] [esquema=db/OpenLicencias.sql] [cadena PostgreSQL con la que crear el esquema]
using System.Data.SqlTypes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

// Listens on the loopback address only. When a PostgreSQL connection string is given, it first
// creates the dbo schema, an identity sequence and the tables from the translated schema file. It
// then serves each accepted client on its own task, with its own Sesion and its own PostgreSQL
// connection.
var escucha = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 1433);
var cadenaEsquema = new NpgsqlConnectionStringBuilder(args.Length > 2 ? args[2] : "Host=localhost");
Sesion.ServidorPg = cadenaEsquema.Host!;
if (args.Length > 2)
{
    using var pg = new NpgsqlConnection(cadenaEsquema.ConnectionString);
    pg.Open();
    new NpgsqlCommand("CREATE SCHEMA IF NOT EXISTS dbo; CREATE SEQUENCE IF NOT EXISTS identidad;"
        + Sesion.Traduce(File.ReadAllText(args[1])).Replace("CREATE TABLE", "CREATE TABLE IF NOT EXISTS"), pg).ExecuteNonQuery();
}
escucha.Start();
while (true)
{
    var cliente = await escucha.AcceptTcpClientAsync();
    _ = Task.Run(() => new Sesion(cliente.GetStream()).Atiende());
}

class Sesion
{
    public static string ServidorPg = "";
    static readonly byte[] colacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS, página 1252
    static long numTransacciones;

    readonly Stream red;
    NpgsqlConnection? pg;
    NpgsqlTransaction? transaccion;
    byte[] descriptor = new byte[8];
    int tamPaquete = 4096;

    public Sesion(Stream red) { this.red = red; }

    public void Atiende()
    {
        try
        {
            while (true)
            {
                byte[] m = Lee(out byte tipo);
                var w = new BinaryWriter(new MemoryStream());
                bool sigue = true;
                switch (tipo)
                {
                    case 0x12: Prelogin(w); break;
                    case 0x10: sigue = Login(m, w); break;
                    case 0x01: Ejecuta(Encoding.Unicode.GetString(m, Cabeceras(m), m.Length - Cabeceras(m)), new(), w, false); break;
                    case 0x03: Rpc(m, w); break;
                    case 0x0E: Transaccion(m, w); break;
                    default: Error(w, 50000, 16, "Tipo de paquete no atendido: " + tipo); Done(w, 0xFD, 2, 0, 0); break;
                }
                Envia(((MemoryStream)w.BaseStream).ToArray());
                if (!sigue) return;
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        finally { pg?.Dispose(); red.Dispose(); }
    }

    // Un mensaje TDS entero: los paquetes hasta el de fin de mensaje
    byte[] Lee(out byte tipo)
    {
        var ms = new MemoryStream();
        var cab = new byte[8];
        do
        {
            red.ReadExactly(cab);
            tipo = cab[0];
            var datos = new byte[(cab[2] << 8 | cab[3]) - 8];
            red.ReadExactly(datos);
            ms.Write(datos);
        } while ((cab[1] & 1) == 0);
        return ms.ToArray();
    }

    void Envia(byte[] datos)
    {
        int hueco = tamPaquete - 8, num = 1;
        for (int i = 0; i == 0 || i < datos.Length; i += hueco, num++)
        {
            int lon = Math.Min(hueco, datos.Length - i);
            bool ultimo = i + lon >= datos.Length;
            red.Write(new byte[] { 4, (byte)(ultimo ? 1 : 0), (byte)((lon + 8) >> 8), (byte)(lon + 8), 0, 0, (byte)num, 0 });
            red.Write(datos, i, lon);
        }
        red.Flush();
    }

    static int Cabeceras(byte[] m) { return BitConverter.ToInt32(m, 0); }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> cuerpo)
    {
        var c = new BinaryWriter(new MemoryStream());
        cuerpo(c);
        byte[] b = ((MemoryStream)c.BaseStream).ToArray();
        w.Write(token); w.Write((ushort)b.Length); w.Write(b);
    }

    static void BVarchar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    static void BVarbyte(BinaryWriter w, byte[] b) { w.Write((byte)b.Length); w.Write(b); }

    static void Done(BinaryWriter w, byte token, ushort estado, ushort orden, long filas)
    {
        w.Write(token); w.Write(estado); w.Write(orden); w.Write(filas);
    }

    static void Error(BinaryWriter w, int numero, byte clase, string mensaje)
    {
        Token(w, 0xAA, c =>
        {
            c.Write(numero); c.Write((byte)1); c.Write(clase);
            c.Write((ushort)mensaje.Length); c.Write(Encoding.Unicode.GetBytes(mensaje));
            BVarchar(c, "SqlServer"); BVarchar(c, ""); c.Write(1);
        });
    }

    static void Prelogin(BinaryWriter w)
    {
        // VERSION, ENCRYPTION (no soportado), INSTOPT y MARS
        w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF });
        w.Write(new byte[] { 11, 0, 0x08, 0x34, 0, 0, 2, 0, 0 });
    }

    bool Login(byte[] m, BinaryWriter w)
    {
        string Cadena(int i) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, i), BitConverter.ToUInt16(m, i + 2) * 2);
        byte[] clave = m.Skip(BitConverter.ToUInt16(m, 44)).Take(BitConverter.ToUInt16(m, 46) * 2)
            .Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray();
        string usuario = Cadena(40), nomBase = Cadena(68);
        tamPaquete = BitConverter.ToInt32(m, 8);
        try
        {
            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = ServidorPg, Username = usuario, Password = Encoding.Unicode.GetString(clave), Database = nomBase
            }.ConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            Error(w, 18456, 14, "Login failed for user '" + usuario + "'. " + e.Message);
            Done(w, 0xFD, 2, 0, 0);
            return false;
        }
        Token(w, 0xE3, c => { c.Write((byte)1); BVarchar(c, nomBase); BVarchar(c, "master"); });
        Token(w, 0xE3, c => { c.Write((byte)7); BVarbyte(c, colacion); BVarbyte(c, new byte[0]); });
        Token(w, 0xE3, c => { c.Write((byte)4); BVarchar(c, tamPaquete.ToString()); BVarchar(c, "4096"); });
        Token(w, 0xAD, c =>
        {
            c.Write((byte)1); c.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarchar(c, "Microsoft SQL Server"); c.Write(new byte[] { 11, 0, 0x08, 0x34 });
        });
        Done(w, 0xFD, 0, 0, 0);
        return true;
    }

    void Transaccion(byte[] m, BinaryWriter w)
    {
        ushort peticion = BitConverter.ToUInt16(m, Cabeceras(m));
        byte tipo;
        if (peticion == 5)
        {
            transaccion = pg!.BeginTransaction();
            descriptor = BitConverter.GetBytes(Interlocked.Increment(ref numTransacciones));
            Token(w, 0xE3, c => { c.Write((byte)8); BVarbyte(c, descriptor); BVarbyte(c, new byte[0]); });
        }
        else
        {
            if (peticion == 7) { transaccion!.Commit(); tipo = 9; }
            else { transaccion!.Rollback(); tipo = 10; }
            transaccion = null;
            Token(w, 0xE3, c => { c.Write(tipo); BVarbyte(c, new byte[0]); BVarbyte(c, descriptor); });
        }
        Done(w, 0xFD, 0, 0, 0);
    }

    void Rpc(byte[] m, BinaryWriter w)
    {
        int p = Cabeceras(m);
        int lon = BitConverter.ToUInt16(m, p);
        // Only sp_executesql is run. Any other procedure name, or a call with no parameters, gets
        // error 2812, whereas SQL Server runs any stored procedure that exists.
        string proc = lon == 0xFFFF ? (BitConverter.ToUInt16(m, p + 2) == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(m, p + 2, lon * 2);
        p += (lon == 0xFFFF ? 4 : 2 + lon * 2) + 2;
        var valores = new List<(string, object)>();
        while (p < m.Length)
        {
            string nombre = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
            p += 2 + m[p] * 2;
            valores.Add((nombre, LeeValor(m, ref p)));
        }
        if (proc != "sp_executesql" || valores.Count == 0)
        {
            Error(w, 2812, 16, "Could not find stored procedure '" + proc + "'.");
            Done(w, 0xFE, 2, 0, 0);
            return;
        }
        // The second parameter, the declaration list, is skipped, so parameter types come from the
        // values that LeeValor decoded and not from the declared types as in SQL Server.
        Ejecuta((string)valores[0].Item2, valores.Skip(2).ToList(), w, true);
    }

    // Valor de un parámetro RPC según su TYPE_INFO
    static object LeeValor(byte[] m, ref int p)
    {
        byte t = m[p++];
        if (t == 0x26 || t == 0x6F || t == 0x6A || t == 0x6C)
        {
            p++;
            byte precision = 0, escala = 0;
            if (t == 0x6A || t == 0x6C) { precision = m[p++]; escala = m[p++]; }
            int n = m[p++];
            byte[] v = m[p..(p + n)];
            p += n;
            if (n == 0) return DBNull.Value;
            switch (t)
            {
                case 0x26: return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v) : n == 4 ? BitConverter.ToInt32(v) : BitConverter.ToInt64(v);
                case 0x6F: return new SqlDateTime(BitConverter.ToInt32(v), BitConverter.ToInt32(v, 4)).Value;
                default:
                    var partes = new int[4];
                    Buffer.BlockCopy(v, 1, partes, 0, n - 1);
                    return new SqlDecimal(precision, escala, v[0] == 1, partes).Value;
            }
        }
        if (t != 0xA7 && t != 0xAF && t != 0xE7 && t != 0xEF) throw new NotSupportedException("Tipo TDS no atendido: " + t);
        int lon = BitConverter.ToUInt16(m, p + 7);
        p += 9;
        if (lon == 0xFFFF) return DBNull.Value;
        p += lon;
        return (t >= 0xE7 ? Encoding.Unicode : Encoding.Latin1).GetString(m, p - lon, lon);
    }

    // Reescribe solo el T-SQL que usan el esquema y las consultas de LINQ to SQL
    public static string Traduce(string sql)
    {
        // Rewrites only the few T-SQL constructs handled here and leaves any other syntax for
        // PostgreSQL to reject. It also splits a batch into statements at blank lines, which SQL
        // Server itself does not do.
        sql = Regex.Replace(sql, @"\[([^\]]*)\]", "\"$1\"");
        sql = Regex.Replace(sql, @"CONVERT\(([^,()]+(?:\([^)]*\))?),\s*([^()]+(?:\([^()]*\))?)\)", "CAST($2 AS $1)");
        sql = sql.Replace("SCOPE_IDENTITY()", "CAST(lastval() AS numeric(38,0))").Replace("COUNT(*)", "CAST(COUNT(*) AS int)");
        sql = Regex.Replace(sql, @"\bdatetime\b", "timestamp", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"IDENTITY(\(\d+,\s*\d+\))?", "DEFAULT nextval('identidad')");
        // Las sentencias de un lote van separadas por una línea en blanco; TOP (n) pasa a LIMIT n
        return string.Join(";\n", Regex.Split(sql, @"\r?\n[ \t]*\r?\n").Select(s =>
        {
            var top = Regex.Match(s, @"TOP \((\d+)\)");
            return top.Success ? s.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value : s;
        }));
    }

    void Ejecuta(string sql, List<(string, object)> parametros, BinaryWriter w, bool rpc)
    {
        byte fin = (byte)(rpc ? 0xFF : 0xFD);
        ushort error = 0;
        try
        {
            using var cmd = new NpgsqlCommand(Traduce(sql), pg);
            foreach (var (nombre, valor) in parametros) cmd.Parameters.AddWithValue(nombre.TrimStart('@'), valor);
            using var r = cmd.ExecuteReader();
            do
            {
                if (r.FieldCount == 0) continue;
                var esquema = r.GetColumnSchema();
                var texto = new bool[r.FieldCount];
                w.Write((byte)0x81); w.Write((ushort)r.FieldCount);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    w.Write(0); w.Write((ushort)1);
                    Type tipo = r.GetFieldType(i);
                    if (tipo == typeof(int) || tipo == typeof(long) || tipo == typeof(short)) { w.Write((byte)0x26); w.Write((byte)(tipo == typeof(int) ? 4 : tipo == typeof(long) ? 8 : 2)); }
                    else if (tipo == typeof(decimal)) { w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)(esquema[i].NumericPrecision ?? 38)); w.Write((byte)(esquema[i].NumericScale ?? 0)); }
                    else if (tipo == typeof(DateTime)) { w.Write((byte)0x6F); w.Write((byte)8); }
                    else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(colacion); texto[i] = true; }
                    BVarchar(w, r.GetName(i));
                }
                long filas = 0;
                for (; r.Read(); filas++)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        object v = r.GetValue(i);
                        if (v is DBNull) { if (texto[i]) w.Write((ushort)0xFFFF); else w.Write((byte)0); continue; }
                        switch (v)
                        {
                            case int x: w.Write((byte)4); w.Write(x); break;
                            case long x: w.Write((byte)8); w.Write(x); break;
                            case short x: w.Write((byte)2); w.Write(x); break;
                            case DateTime x: var f = new SqlDateTime(x); w.Write((byte)8); w.Write(f.DayTicks); w.Write(f.TimeTicks); break;
                            case decimal x:
                                var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(x), esquema[i].NumericPrecision ?? 38, esquema[i].NumericScale ?? 0);
                                w.Write((byte)17); w.Write((byte)(d.IsPositive ? 1 : 0));
                                foreach (int parte in d.Data) w.Write(parte);
                                break;
                            default: byte[] b = Encoding.Unicode.GetBytes(v.ToString()!); w.Write((ushort)b.Length); w.Write(b); break;
                        }
                    }
                }
                Done(w, fin, 0x11, 0xC1, filas);
            } while (r.NextResult());
            r.Close();
            if (r.RecordsAffected >= 0) Done(w, fin, 0x11, 0xC3, r.RecordsAffected);
        }
        catch (Exception e)
        {
            // Every failure is reported as error 50000, class 16, carrying the PostgreSQL message,
            // instead of SQL Server's own error numbers.
            Error(w, 50000, 16, e.Message);
            error = 2;
        }
        if (rpc) { w.Write((byte)0x79); w.Write(0); }
        Done(w, (byte)(rpc ? 0xFE : 0xFD), error, 0, 0);
    }
}
