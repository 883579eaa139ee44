using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using PelvizaBaseControls;
using SG384Server;
using Xunit;

namespace ObdeTra.Tests;

// One class: the serial port type and the UpdateDac event are static.
public class PeripheralTests
{
    /// <summary>
    /// Polls every 50 ms, up to 200 times (about 10 s), then asserts the condition, so a timeout
    /// fails the test instead of hanging it.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [AvaloniaFact]
    public async Task Sg384IsAddedDrivenFromViewAndRemovedWhenItStops()
    {
        var culture = CultureInfo.CurrentCulture;
        // Read-backs such as "-20.5" must not depend on the culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // A fresh temporary directory means the reload at 457 sees only what this test saved.
        MainConfig.ConfigsDirectory = Directory.CreateTempSubdirectory().FullName;
        var server = new Server();
        using var stop = new CancellationTokenSource();
        int port = FreePort();
        // The server runs on the thread pool until stop is cancelled.
        var serving = Task.Run(() => server.Run(port, stop.Token));
        var peripheral = new ManagerPeripheralDevice { IPAddress = "127.0.0.1", Port = port };
        var generators = new ManagerGenerators(peripheral);
        generators.SetConfig(new MainConfig());
        generators.IsAutoEnableRefOutGeneratorConnected = true;
        peripheral.RegisterDeviceTypeMonitoring<SG384>();
        generators.RegisterDeviceTypeMonitoring<GSG384>();
        var requests = new List<UpdateDacArgs>();
        bool take = false;
        // Records each modulation request and answers IsTurn from take, standing for a converter
        // that can or cannot produce the LF signal.
        EventHandler<UpdateDacArgs> converter = (s, a) => { requests.Add(a); a.IsTurn = take; };
        GSG384.UpdateDac += converter;
        _ = peripheral.StartMonitoring(100);
        try
        {
            await Until(() => generators.All.Count == 1);
            var g = generators.Selected!;
            // With auto-enable set, the generator is expected to switch its reference output on
            // ("ENBC" = "1") when it connects; the reload checks that the flag itself was saved.
            Assert.Equal("1", server.Values["ENBC"]);
            var reloaded = new ManagerGenerators(peripheral);
            reloaded.SetConfig(new MainConfig());
            Assert.True(reloaded.IsAutoEnableRefOutGeneratorConnected);

            var view = new GeneratorsView { DataContext = generators };
            new Window { Content = view }.Show();
            g.Frequency = 2e9;
            g.Level = -20.5;
            ((StackPanel)view.Content!).Children.OfType<ToggleButton>().Single()
                .SetCurrentValue(ToggleButton.IsCheckedProperty, true);
            // The server keeps each value exactly as sent: 2 GHz as "2000000000", the level under
            // the invariant culture as "-20.5".
            Assert.Equal("2000000000", server.Values["FREQ"]);
            Assert.Equal("-20.5", server.Values["AMPR"]);
            Assert.Equal(-20.5, g.Level);
            Assert.Equal("1", server.Values["ENBR"]);
            Assert.True(g.Enable);

            // Below the type-N range the BNC output takes the level and the output state.
            g.Frequency = 100e3;
            Assert.Equal(("0", "1", "-20.5"), (server.Values["ENBR"], server.Values["ENBL"], server.Values["AMPL"]));

            // Modulation with no converter to make the LF stays off.
            g.FrequencyModulation = 1234;
            Assert.Empty(requests);
            g.EnableModulation = true;
            Assert.False(g.EnableModulation);
            Assert.Equal("0", server.Values["MODL"]);

            take = true;
            g.TypeModulation = g.TypeModulationList[1];
            g.EnableModulation = true;
            // After modulation is enabled with a converter that accepts, the last request asks for
            // a sine at the set 1234 Hz.
            var on = requests.Last();
            Assert.True(on.Enable && on.IsSin);
            Assert.Equal(1234, on.Frequency);
            Assert.Equal(("1", "1", "5", "10000"), (server.Values["MODL"], server.Values["TYPE"], server.Values["MFNC"], server.Values["FDEV"]));
            g.FrequencyModulation = 2000;
            Assert.Equal(2000, requests.Last().Frequency);
            // DisableAll must withdraw the converter request and switch off the output enabled at
            // 474.
            generators.DisableAll();
            Assert.False(requests.Last().Enable);
            Assert.Equal("0", server.Values["ENBL"]);

            stop.Cancel();
            await serving;
            // The next command finds the instrument gone.
            g.Level = -10;
            // Monitoring must then drop the generator and clear the selection.
            await Until(() => generators.All.Count == 0);
            Assert.Null(generators.Selected);
        }
        finally
        {
            GSG384.UpdateDac -= converter;
            peripheral.Dispose();
            stop.Cancel();
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// Serial port with a SolbeLia device behind it: answers "*idn?" and keeps "CMD value".
    /// </summary>
    public class SolbeLiaPort : ISerialPort
    {
        /// <summary>
        /// The test sets only a port type, not an instance, so what is written is gathered in this
        /// static queue.
        /// </summary>
        public static readonly ConcurrentQueue<string> Written = new();
        private readonly Dictionary<string, string> values = [];
        private string reply = "";
        public void Init(string portName) { }
        public string[] GetPortNames() => ["ttyTEST0"];
        public void SetBaudRate(double baudRate) { }
        public void SetWriteTimeout(double writeTimeout) { }
        public void SetReadTimeout(double readTimeout) { }
        public bool Open() => true;
        public void Close() { }
        /// <summary>
        /// A query sets the reply that the next ReadLine returns; a setting stores its value, or an
        /// empty one if the line has no space.
        /// </summary>
        public void WriteLine(string line)
        {
            Written.Enqueue(line);
            var parts = line.Split(' ', 2);
            if (line == "*idn?")
                reply = "Omega,PELVIZA-LF,1";
            else if (line.EndsWith('?'))
                reply = values.GetValueOrDefault(line[..^1], "");
            else
                values[parts[0]] = parts.Length > 1 ? parts[1] : "";
        }
        /// <summary>
        /// Each read clears the reply, so a read without a preceding query returns just the line
        /// end.
        /// </summary>
        public string ReadLine()
        {
            var r = reply;
            reply = "";
            return r + "\r\n";
        }
    }

    [AvaloniaFact]
    public async Task SolbeLiaSwitchIsLockedOnConnectAndUnlockedByUnlockAll()
    {
        ComDeviceBase._typeSerialPort = typeof(SolbeLiaPort);
        var peripheral = new ManagerPeripheralDevice();
        var switches = new ManagerSwitchesViewModel(peripheral, true);
        peripheral.RegisterDeviceTypeMonitoring<SolbeLia>();
        switches.RegisterDeviceTypeMonitoring<SSolbeLia>();
        _ = peripheral.StartMonitoring(20);
        try
        {
            await Until(() => switches.All.Count == 1);
            Assert.True(switches.All[0].IsLock);
            switches.UnlockAll();
            // The command before the last line written must be "LOCK 0", so one more line is
            // written after the unlock command.
            Assert.Equal("LOCK 0", SolbeLiaPort.Written.Reverse().Skip(1).First());
            Assert.False(switches.All[0].IsLock);
        }
        finally
        {
            peripheral.Dispose();
            ComDeviceBase._typeSerialPort = typeof(DesktopSerialPort);
        }
    }
}
