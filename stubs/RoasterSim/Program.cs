// RoasterSim: a stand-in for the roaster's controller, which these machines lack. It keeps a simple roaster model,
// stepped once a second: ET moves toward a level set by the burner (lower with the damper open or cooling on),
// BT follows with a lag; CHARGE puts cold beans in (BT drops to a turning point, then rises through dry end and
// the cracks), DROP takes them out.
//
// Usage: dotnet run --project stubs/RoasterSim [httpPort=8080] [modbusPort=5020]   (both on 127.0.0.1)
//
// HTTP (basic authentication is accepted, not required):
//   GET  /status                   one flat JSON object: bt, et, burner, damper, drum, pidbt, sw_burner, sw_cooling,
//                                  sw_agitator, sw_lamp, sw_hopper, sw_drumdoor, sw_flapcooler, sw_reset (0/1),
//                                  buzzer, warning (0/1)
//   POST /burner?value=N, /damper?value=N, /drum?value=N, /pidbt?value=N      analog outputs (0..100; pidbt in °C)
//   POST /switch/<name>/on, /switch/<name>/off    name: burner, cooling, agitator, lamp, hopper, drumdoor, flapcooler,
//                                  reset (clears the warning), buzzer
//   POST /event/<name>             name: start (burner on), charge (beans in), tp, dryend, crack1, crack2,
//                                  drop (beans out, cooling on), coolend (cooling off)
//   POST /update                   firmware upload (multipart, field "firmware"); answers with what it received
//
// Modbus TCP (any unit id; functions 3 and 4 read the same table, 6 writes one register):
//   0 BT x10, 1 ET x10 (read only)   2 burner, 3 damper, 4 drum, 5 PID-BT setpoint (°C)
//   10..16 switches burner, cooling, agitator, lamp, flap hopper, drum door, flap cooler (0/1)
//   17 reset (write 1: clears the warning), 18 buzzer (0/1), 19 warning (0/1, read only)
//   20..27 events start, charge, tp, dryend, crack1, crack2, drop, coolend (write 1)
using System.Net;
using System.Net.Sockets;
using System.Text;

int httpPort = args.Length > 0 ? int.Parse(args[0]) : 8080;
int modbusPort = args.Length > 1 ? int.Parse(args[1]) : 5020;
var roaster = new Roaster();
using var stepper = new Timer(_ => roaster.Step(), null, 1000, 1000);
_ = Task.Run(() => ModbusServer.Run(roaster, modbusPort));

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{httpPort}");
builder.Logging.ClearProviders();
var app = builder.Build();
app.Use(async (ctx, next) =>
{
    ctx.Response.Headers["Access-Control-Allow-Origin"] = "*"; // firmware.html posts from a file:// page
    await next();
});
app.MapGet("/status", () => Results.Text(roaster.StatusJson(), "application/json"));
foreach (var name in Roaster.AnalogNames)
    app.MapPost("/" + name, (int value) => { roaster.SetAnalog(name, value); return Results.Text("OK"); });
app.MapPost("/switch/{name}/{state}", (string name, string state) =>
    roaster.SetSwitch(name, state == "on") ? Results.Text("OK") : Results.NotFound());
app.MapPost("/event/{name}", (string name) => roaster.Event(name) ? Results.Text("OK") : Results.NotFound());
app.MapPost("/update", async (HttpRequest request) =>
{
    if (!request.HasFormContentType) return Results.BadRequest("expected multipart/form-data with a 'firmware' file");
    var file = (await request.ReadFormAsync()).Files["firmware"];
    if (file == null) return Results.BadRequest("no 'firmware' file in the form");
    Console.WriteLine($"firmware upload: {file.FileName}, {file.Length} bytes");
    return Results.Text($"Firmware received: {file.FileName} ({file.Length} bytes)");
});
Console.WriteLine($"RoasterSim: HTTP on 127.0.0.1:{httpPort}, Modbus TCP on 127.0.0.1:{modbusPort}");
app.Run();

class Roaster
{
    public static readonly string[] AnalogNames = { "burner", "damper", "drum", "pidbt" };
    public static readonly string[] SwitchNames = { "burner", "cooling", "agitator", "lamp", "hopper", "drumdoor", "flapcooler", "reset", "buzzer" };
    public static readonly string[] EventNames = { "start", "charge", "tp", "dryend", "crack1", "crack2", "drop", "coolend" };

    private readonly object sync = new();
    private double bt = 25, et = 25, bean = 25;
    private bool beansIn, warning;
    private readonly int[] analog = new int[4];
    private readonly bool[] switches = new bool[SwitchNames.Length];

    public void Step()
    {
        lock (sync)
        {
            double heat = switches[0] ? analog[0] / 100.0 : 0;
            double level = 25 + 300 * heat * (1 - 0.35 * analog[1] / 100.0) * (switches[1] ? 0.6 : 1);
            et += (level - et) / 40;
            if (beansIn)
            {
                bean += (et - bean) * 0.0045;   // the beans take heat from the drum air
                et -= (et - bean) * 0.006;
                bt += (bean - bt) / 35;         // the probe sits in the bean mass
            }
            else
            {
                bt += (et - bt) / 15;           // empty drum: the probe reads the air
            }
            warning = warning || bt > 240 || et > 280;
        }
    }

    public string StatusJson()
    {
        lock (sync)
        {
            var sb = new StringBuilder("{");
            sb.Append(FormattableString.Invariant($"\"bt\":{bt:0.0},\"et\":{et:0.0}"));
            for (int i = 0; i < AnalogNames.Length; i++) sb.Append($",\"{AnalogNames[i]}\":{analog[i]}");
            for (int i = 0; i < SwitchNames.Length - 1; i++) sb.Append($",\"sw_{SwitchNames[i]}\":{(switches[i] ? 1 : 0)}");
            sb.Append($",\"buzzer\":{(switches[8] ? 1 : 0)},\"warning\":{(warning ? 1 : 0)}}}");
            return sb.ToString();
        }
    }

    public bool SetAnalog(string name, int value)
    {
        int i = Array.IndexOf(AnalogNames, name);
        if (i < 0) return false;
        lock (sync) analog[i] = Math.Clamp(value, 0, i == 3 ? 300 : 100);
        return true;
    }

    public bool SetSwitch(string name, bool on)
    {
        int i = Array.IndexOf(SwitchNames, name);
        if (i < 0) return false;
        lock (sync)
        {
            switches[i] = on;
            if (name == "reset" && on) warning = false;
        }
        return true;
    }

    public bool Event(string name)
    {
        if (Array.IndexOf(EventNames, name) < 0) return false;
        lock (sync)
        {
            switch (name)
            {
                case "start": switches[0] = true; break;
                case "charge": if (!beansIn) { beansIn = true; bean = 25; } break;
                case "drop": beansIn = false; switches[1] = true; break;
                case "coolend": switches[1] = false; break;
            }
        }
        Console.WriteLine("event: " + name);
        return true;
    }

    // Modbus register table (see the map at the top)
    public int Read(int address)
    {
        lock (sync)
        {
            if (address == 0) return (int)Math.Round(bt * 10);
            if (address == 1) return (int)Math.Round(et * 10);
            if (address >= 2 && address <= 5) return analog[address - 2];
            if (address >= 10 && address <= 18) return switches[address - 10] ? 1 : 0;
            if (address == 19) return warning ? 1 : 0;
            if (address >= 20 && address <= 27) return 0;
            return -1;
        }
    }

    public bool Write(int address, int value)
    {
        if (address >= 2 && address <= 5) return SetAnalog(AnalogNames[address - 2], value);
        if (address >= 10 && address <= 18) return SetSwitch(SwitchNames[address - 10], value != 0);
        if (address >= 20 && address <= 27) return value == 0 || Event(EventNames[address - 20]);
        return false;
    }
}

static class ModbusServer
{
    public static async Task Run(Roaster roaster, int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(roaster, client));
        }
    }

    private static async Task Serve(Roaster roaster, TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var header = new byte[7];
            try
            {
                while (await stream.ReadAtLeastAsync(header, 7, false) == 7)
                {
                    int length = (header[4] << 8) | header[5];
                    var pdu = new byte[length - 1];
                    await stream.ReadExactlyAsync(pdu);
                    byte[] reply = Handle(roaster, pdu);
                    var frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4); // transaction and protocol id
                    frame[4] = (byte)((reply.Length + 1) >> 8); frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    reply.CopyTo(frame, 7);
                    await stream.WriteAsync(frame);
                }
            }
            catch (IOException) { }
        }
    }

    private static byte[] Handle(Roaster roaster, byte[] pdu)
    {
        byte function = pdu[0];
        int address = (pdu[1] << 8) | pdu[2], word = (pdu[3] << 8) | pdu[4];
        if (function == 3 || function == 4)
        {
            // Reads of any quantity are served here, while the Modbus standard caps a read at 125
            // registers and answers more with exception code 3.
            var reply = new byte[2 + 2 * word];
            reply[0] = function; reply[1] = (byte)(2 * word);
            for (int i = 0; i < word; i++)
            {
                int value = roaster.Read(address + i);
                if (value < 0) return new byte[] { (byte)(function | 0x80), 2 };
                reply[2 + 2 * i] = (byte)(value >> 8); reply[3 + 2 * i] = (byte)value;
            }
            return reply;
        }
        if (function == 6)
            return roaster.Write(address, (short)word) ? pdu[..5] : new byte[] { 0x86, 2 };
        return new byte[] { (byte)(function | 0x80), 1 };
    }
}
