// Stand-in for SQL Server, which can't be had here: a TDS 7.4 server on localhost:1433 that speaks as much
// of the protocol as Mono's SqlClient needs, and carries out the two stored procedures of db/Schema.sql
// over one complaints table kept in memory. Each connection is served on its own thread.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var codePage1252 = Encoding.GetEncoding(1252);
byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
string[] insertParameters = { "Category", "BrokersOfficeWhereComplaintReceive", "PolicyNo", "ClaimNo", "ComplaintantName", "BriefSummaryOfComplaint", "EmailID" };
string[] detailColumns = { "ComplaintID", "ComplaintDate", "ComplaintantName", "Category", "PolicyNo", "BriefSummaryOfComplaint", "EmailID" };
var complaints = new List<Dictionary<string, object?>>();

var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on localhost:1433");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    try
    {
        while (true)
        {
            var (type, data) = ReadMessage(stream);
            var answer = new MemoryStream();
            var w = new BinaryWriter(answer);
            if (type == 0x12) // PRELOGIN: VERSION and ENCRYPTION = not supported
                w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
            else if (type == 0x10) // LOGIN7: the collation, LOGINACK, DONE
            {
                Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(collation); t.Write((byte)0); });
                Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(t, "SQL Server stand-in"); t.Write(new byte[] { 16, 0, 0, 0 }); });
                Done(w, 0xFD, 0, 0);
            }
            else if (type == 0x03)
                Call(new BinaryReader(new MemoryStream(data)), w);
            Send(stream, answer.ToArray());
        }
    }
    catch (IOException) { }
}

(byte, byte[]) ReadMessage(Stream stream)
{
    var data = new MemoryStream();
    var header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var body = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(body);
        data.Write(body);
    } while ((header[1] & 1) == 0);
    return (header[0], data.ToArray());
}

void Send(Stream stream, byte[] body)
{
    var length = body.Length + 8;
    stream.Write(new byte[] { 4, 1, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 });
    stream.Write(body);
}

void Call(BinaryReader r, BinaryWriter w)
{
    // Skips the ALL_HEADERS block unread, so any transaction descriptor the client sends has no
    // effect here, unlike SQL Server.
    r.BaseStream.Position = r.ReadInt32(); // ALL_HEADERS
    var procedure = Chars(r, r.ReadUInt16());
    r.ReadUInt16(); // option flags
    var supplied = new Dictionary<string, object?>();
    while (r.BaseStream.Position < r.BaseStream.Length)
    {
        var name = Chars(r, r.ReadByte()).TrimEnd().TrimStart('@');
        var status = r.ReadByte();
        var value = ReadValue(r);
        if (status != 0x02)
            supplied[name] = value;
    }
    if (procedure == "SP_InsertIrdaComplaint")
    {
        if (Missing(w, procedure, insertParameters, supplied))
            return;
        lock (complaints)
        {
            // Numbers come from the list's count plus one and the date from the local clock, and
            // the list lives only in this process, so the complaints and their numbering start
            // again from 1 after each restart, which a SQL Server table would not do.
            supplied["ComplaintID"] = (long)complaints.Count + 1;
            supplied["ComplaintDate"] = DateTime.Now;
            complaints.Add(supplied);
        }
        Rows(w, new[] { "ComplaintID" }, new[] { supplied });
    }
    else if (procedure == "SP_GetIRDACompalintDetailsByComplaintID")
    {
        if (Missing(w, procedure, new[] { "ComplaintID" }, supplied))
            return;
        lock (complaints)
            Rows(w, detailColumns, complaints.Where(c => Equals(c["ComplaintID"], supplied["ComplaintID"])).ToList());
    }
    else
        Error(w, 2812, $"Could not find stored procedure '{procedure}'.", procedure);
}

object? ReadValue(BinaryReader r)
{
    var type = r.ReadByte();
    if (type == 0x26) // IntN
    {
        r.ReadByte();
        var length = r.ReadByte();
        return length == 0 ? null : (long)new BigInteger(r.ReadBytes(length));
    }
    // Only IntN, varchar (0xA7) and nvarchar (0xE7) parameters are read; any other type throws an
    // IOException, which Serve catches and then closes the connection, whereas SQL Server accepts
    // every parameter type.
    if (type != 0xA7 && type != 0xE7)
        throw new IOException($"Parameter type 0x{type:X2} is not served");
    r.ReadUInt16();
    r.ReadBytes(5);
    var size = r.ReadUInt16();
    if (size == 0xFFFF)
        return null;
    var bytes = r.ReadBytes(size);
    return type == 0xA7 ? codePage1252.GetString(bytes) : Encoding.Unicode.GetString(bytes);
}

bool Missing(BinaryWriter w, string procedure, string[] parameters, Dictionary<string, object?> supplied)
{
    var missing = parameters.FirstOrDefault(p => !supplied.ContainsKey(p));
    if (missing != null)
        Error(w, 201, $"Procedure or function '{procedure}' expects parameter '@{missing}', which was not supplied.", procedure);
    return missing != null;
}

void Rows(BinaryWriter w, string[] columns, IList<Dictionary<string, object?>> rows)
{
    w.Write((byte)0x81);
    w.Write((ushort)columns.Length);
    foreach (var column in columns)
    {
        w.Write(0);
        w.Write((ushort)1);
        if (column == "ComplaintID")
            w.Write(new byte[] { 0x26, 8 });
        else if (column == "ComplaintDate")
            w.Write(new byte[] { 0x6F, 8 });
        else
        {
            w.Write((byte)0xE7);
            w.Write((ushort)1000);
            w.Write(collation);
        }
        BVarChar(w, column);
    }
    foreach (var row in rows)
    {
        w.Write((byte)0xD1);
        foreach (var column in columns)
        {
            var value = row[column];
            if (value is long id)
            {
                w.Write((byte)8);
                w.Write(id);
            }
            else if (value is DateTime date)
            {
                w.Write((byte)8);
                w.Write((date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)(date.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
            }
            else if (value is string text)
            {
                w.Write((ushort)(text.Length * 2));
                w.Write(Encoding.Unicode.GetBytes(text));
            }
            else
                w.Write((ushort)0xFFFF);
        }
    }
    w.Write((byte)0x79);
    w.Write(0);
    Done(w, 0xFE, 0x10, rows.Count);
}

void Error(BinaryWriter w, int number, string message, string procedure)
{
    Token(w, 0xAA, t =>
    {
        t.Write(number);
        t.Write((byte)1);
        t.Write((byte)16);
        t.Write((ushort)message.Length);
        t.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(t, "localhost");
        BVarChar(t, procedure);
        t.Write(1);
    });
    Done(w, 0xFE, 0x02, 0);
}

void Token(BinaryWriter w, byte token, Action<BinaryWriter> write)
{
    var body = new MemoryStream();
    write(new BinaryWriter(body));
    w.Write(token);
    w.Write((ushort)body.Length);
    w.Write(body.ToArray());
}

void Done(BinaryWriter w, byte token, ushort status, long count)
{
    w.Write(token);
    w.Write(status);
    w.Write((ushort)0);
    w.Write(count);
}

void BVarChar(BinaryWriter w, string text)
{
    w.Write((byte)text.Length);
    w.Write(Encoding.Unicode.GetBytes(text));
}

string Chars(BinaryReader r, int count) => Encoding.Unicode.GetString(r.ReadBytes(count * 2));
