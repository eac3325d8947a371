// Stand-in for the BluetoothLEHardwareInterface BLE plug-in (a device): a scan finds a simulated smart
// trainer (Cycling Power 1818/2A63 with its control point 2A66, Fitness Machine 1826/2AD9, Speed and Cadence
// 1816/2A5B) and a heart-rate strap (180D/2A37). A hidden driver object runs the rider in game time; every
// callback comes from its Update, on a later frame. Fitness Machine control-point writes are obeyed: 0x00
// control, 0x05 ERG target, 0x11 simulation (grade). De-initializing drops every link.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class BluetoothLEHardwareInterface
{
    public const string TrainerAddress = "C0:FF:EE:00:00:01", TrainerName = "Sim Trainer";
    public const string StrapAddress = "C0:FF:EE:00:00:02", StrapName = "Sim HR Strap";

    class Peripheral
    {
        public string Address, Name; public int Rssi; public float FoundAfter;
        public (string Service, string[] Characteristics)[] Services;
        public bool Connected, HasControl; public Action<string> OnDisconnect;
    }
    class Subscription { public string Address, Characteristic; public Action<string, string, byte[]> Notify; public double Next; }
    sealed class Driver : MonoBehaviour { void Update() => Tick(Time.deltaTime); }

    static Driver driver;
    static Peripheral[] peripherals;
    static readonly List<(double Due, int Frame, Action Call)> queue = new();
    static readonly List<Subscription> subscriptions = new();
    static readonly List<byte[]> writes = new();
    static readonly HashSet<Peripheral> reported = new();
    static double now, scanTime, crank, wheel, lastCrank, lastWheel;
    static bool scanning;
    static string[] scanFilter;
    static Action<string, string> onFound;
    static Action<string, string, int, byte[]> onAdvertising;
    static float power, cadence, heartRate, grade;
    static int target;
    static string mode;

    // Read-only views of the simulated devices, for tests and checks.
    public static bool Initialized { get; private set; }
    public static bool Scanning => scanning;
    public static IReadOnlyList<string> ConnectedAddresses => (peripherals ?? new Peripheral[0]).Where(p => p.Connected).Select(p => p.Address).ToList();
    public static float SimulatedPower => power;
    public static int SimulatedTargetPower => target;
    public static float SimulatedGrade => grade;
    public static float SimulatedCadence => cadence;
    public static float SimulatedHeartRate => heartRate;
    public static string SimulatedMode => mode;   // FREE, ERG or SIM
    public static IReadOnlyList<byte[]> ControlPointWrites => writes;

    public static void Initialize(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction, bool statusMessages = false)
    {
        Use();
        Later(0.1, () => { Initialized = true; action?.Invoke(); });
    }

    // Stops the scan and drops every link, as the real plug-in does; no disconnect callback comes.
    public static void DeInitialize(Action action)
    {
        Use();
        scanning = false;
        foreach (Peripheral p in peripherals) { p.Connected = p.HasControl = false; p.OnDisconnect = null; }
        subscriptions.Clear();
        Later(0.1, () => { Initialized = false; action?.Invoke(); });
    }

    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action,
        Action<string, string, int, byte[]> actionAdvertisingInfo = null, bool rssiOnly = false, bool clearPeripheralList = false, int recordType = 0xFF)
    {
        Use();
        scanning = true; scanTime = 0; reported.Clear();
        scanFilter = serviceUUIDs?.Select(Short).ToArray(); onFound = action; onAdvertising = actionAdvertisingInfo;
    }

    public static void StopScan() { Use(); scanning = false; }

    public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction,
        Action<string, string, string> characteristicAction, Action<string> disconnectAction = null)
    {
        Use();
        Peripheral p = Find(name);
        if (p == null) { Debug.LogWarning("BLE stand-in: no peripheral " + name); return; }
        Later(0.5, () => { p.Connected = true; p.OnDisconnect = disconnectAction; connectAction?.Invoke(p.Address); });
        double t = 0.6;
        foreach (var s in p.Services) Later(t += 0.05, () => { if (p.Connected) serviceAction?.Invoke(p.Address, s.Service); });
        foreach (var s in p.Services)
            foreach (string c in s.Characteristics)
                Later(t += 0.05, () => { if (p.Connected) characteristicAction?.Invoke(p.Address, s.Service, c); });
    }

    public static void DisconnectPeripheral(string address, Action<string> action)
    {
        Use();
        Peripheral p = Find(address);
        Action<string> dropped = null;
        if (p != null && p.Connected)
        {
            p.Connected = p.HasControl = false;
            dropped = p.OnDisconnect; p.OnDisconnect = null;
            subscriptions.RemoveAll(s => s.Address == p.Address);
        }
        Later(0.2, () => { action?.Invoke(address); dropped?.Invoke(address); });
    }

    public static void SubscribeCharacteristicWithDeviceAddress(string address, string service, string characteristic,
        Action<string, string> notificationAction, Action<string, string, byte[]> action)
    {
        Use();
        Peripheral p = Offering(address, service, characteristic);
        if (p == null) return;
        Later(0.2, () =>
        {
            if (!p.Connected) return;
            subscriptions.Add(new Subscription { Address = p.Address, Characteristic = Short(characteristic), Notify = action, Next = now + 1 });
            notificationAction?.Invoke(address, characteristic);
        });
    }

    public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length,
        bool withResponse, Action<string> action)
    {
        Use();
        Peripheral p = Offering(name, service, characteristic);
        // Only the Fitness Machine control point answers: the Cycling Power one (2A66) refuses a write
        // whose indications the client has not enabled, and its opcodes are not these.
        if (p == null || Short(characteristic) != "2AD9" || data == null) return;
        byte[] d = data.Take(length).ToArray();
        writes.Add(d);
        Later(0.1, () => { if (!p.Connected) return; Obey(p, d); action?.Invoke(characteristic); });
    }

    // Fitness Machine control point: 0x00 request control, 0x05 target power (sint16 W),
    // 0x11 simulation (wind sint16 0.001 m/s, grade sint16 0.01 %, crr uint8, cw uint8).
    static void Obey(Peripheral p, byte[] d)
    {
        if (d.Length == 0) return;
        if (d[0] == 0x00) p.HasControl = true;
        else if (!p.HasControl) Debug.LogWarning("BLE stand-in: control point command without control");
        else if (d[0] == 0x05 && d.Length >= 3) { target = (short)(d[1] | d[2] << 8); mode = "ERG"; }
        else if (d[0] == 0x11 && d.Length >= 5) { grade = (short)(d[3] | d[4] << 8) / 100f; mode = "SIM"; }
    }

    static void Use()
    {
        if (driver != null) return;
        // First use, or the world was reset: the devices power up afresh.
        queue.Clear(); subscriptions.Clear(); writes.Clear(); reported.Clear();
        scanning = Initialized = false; now = crank = wheel = lastCrank = lastWheel = 0;
        power = 150; cadence = 88; heartRate = 125; grade = 0; target = 0; mode = "FREE";
        peripherals = new[]
        {
            new Peripheral { Address = TrainerAddress, Name = TrainerName, Rssi = -58, FoundAfter = 0.4f,
                Services = new[] { ("1818", new[] { "2A63", "2A66" }), ("1826", new[] { "2AD9" }), ("1816", new[] { "2A5B" }) } },
            new Peripheral { Address = StrapAddress, Name = StrapName, Rssi = -71, FoundAfter = 0.9f,
                Services = new[] { ("180D", new[] { "2A37" }) } },
        };
        var go = new GameObject("BluetoothLE simulated devices");
        UnityEngine.Object.DontDestroyOnLoad(go);
        driver = go.AddComponent<Driver>();
    }

    static void Later(double delay, Action call) => queue.Add((now + delay, Time.frameCount, call));

    static string Short(string uuid)
    {
        string u = uuid?.ToUpperInvariant();
        return u != null && u.Length == 36 && u.StartsWith("0000") ? u.Substring(4, 4) : u;
    }

    static Peripheral Find(string address) => peripherals.FirstOrDefault(p => p.Address == address || p.Name == address);

    static Peripheral Offering(string address, string service, string characteristic)
    {
        Peripheral p = Find(address);
        if (p != null && p.Connected && p.Services.Any(s => s.Service == Short(service) && s.Characteristics.Contains(Short(characteristic)))) return p;
        Debug.LogWarning($"BLE stand-in: {address} offers no {service}/{characteristic}");
        return null;
    }

    static void Tick(float dt)
    {
        now += dt;
        Ride(dt);
        if (scanning)
        {
            scanTime += dt;
            foreach (Peripheral p in peripherals.Where(p => !reported.Contains(p) && p.FoundAfter <= scanTime).ToList())
            {
                if (scanFilter != null && scanFilter.Length > 0 && !p.Services.Any(s => scanFilter.Contains(s.Service))) continue;
                reported.Add(p);
                onFound?.Invoke(p.Address, p.Name);
                onAdvertising?.Invoke(p.Address, p.Name, p.Rssi, Advertising(p));
            }
        }
        foreach (Subscription s in subscriptions.Where(s => s.Next <= now).ToList())
        {
            if (!subscriptions.Contains(s)) continue;
            s.Next = Math.Max(s.Next + 1, now);
            s.Notify?.Invoke(s.Address, s.Characteristic, Measure(s.Characteristic));
        }
        // Only calls queued on earlier frames; one that throws leaves the rest for the next frame.
        foreach (var q in queue.Where(q => q.Due <= now && q.Frame < Time.frameCount).OrderBy(q => q.Due).ToList())
        {
            queue.Remove(q);
            q.Call();
        }
    }

    // The rider: ~88 rpm and 150 W free, the ERG target within a few seconds, more watts uphill in simulation.
    static void Ride(float dt)
    {
        float goal = mode == "ERG" ? target : Mathf.Clamp(150f + 15f * grade, 60f, 450f);
        power += (goal - power) * Mathf.Min(1f, dt / 1.5f);
        cadence = (mode == "SIM" ? Mathf.Clamp(88f - 1.5f * grade, 60f, 100f) : 88f) + 2f * Mathf.Sin((float)now * 0.3f);
        heartRate += (95f + 0.23f * power - heartRate) * Mathf.Min(1f, dt / 20f);
        lastCrank = Turn(ref crank, cadence / 60f, dt, lastCrank);
        lastWheel = Turn(ref wheel, cadence / 60f * 2.9411764f, dt, lastWheel);
    }

    // Advances a revolution counter; returns the time of its last whole revolution.
    static double Turn(ref double revs, float perSecond, float dt, double last)
    {
        double before = revs;
        revs += perSecond * dt;
        return Math.Floor(revs) > Math.Floor(before) ? now - (revs - Math.Floor(revs)) / perSecond : last;
    }

    static byte[] Measure(string characteristic)
    {
        int watts = Mathf.RoundToInt(power + 3f * Mathf.Sin((float)now * 1.7f));
        long crankRevs = (long)crank, crankTime = (long)(lastCrank * 1024), wheelTime = (long)(lastWheel * 1024);
        return characteristic switch
        {
            // flags 0x0020 (crank data), power sint16, crank revolutions uint16, last crank event 1/1024 s
            "2A63" => Pack((0x20, 2), (watts, 2), (crankRevs, 2), (crankTime, 2)),
            // flags 0x03 (wheel and crank data), wheel revolutions uint32 + event, crank revolutions uint16 + event
            "2A5B" => Pack((0x03, 1), ((long)wheel, 4), (wheelTime, 2), (crankRevs, 2), (crankTime, 2)),
            // flags 0x06 (contact supported and detected), bpm uint8
            "2A37" => Pack((0x06, 1), (Mathf.RoundToInt(heartRate + 1.5f * Mathf.Sin((float)now * 0.5f)), 1)),
            _ => new byte[0],
        };
    }

    static byte[] Pack(params (long Value, int Size)[] fields)
    {
        var b = new List<byte>();
        foreach (var (v, n) in fields) for (int i = 0; i < n; i++) b.Add((byte)(v >> 8 * i));
        return b.ToArray();
    }

    // Flags, complete list of 16-bit service UUIDs, complete local name.
    static byte[] Advertising(Peripheral p)
    {
        var b = new List<byte> { 2, 0x01, 0x06, (byte)(1 + 2 * p.Services.Length), 0x03 };
        foreach (var s in p.Services) { int u = Convert.ToInt32(s.Service, 16); b.Add((byte)u); b.Add((byte)(u >> 8)); }
        b.Add((byte)(1 + p.Name.Length)); b.Add(0x09);
        b.AddRange(System.Text.Encoding.ASCII.GetBytes(p.Name));
        return b.ToArray();
    }
}
