/*
 * Finds and tracks peripheral devices. Device types are registered by their identity string, and
 * StartMonitoring then calls CheckPorts in a loop. Each pass first retries every known device that
 * has lost contact and drops it if the retry fails. It then tries every registered type: network
 * types at the configured address and port, and serial types on each port not yet claimed.
 * Connected devices are kept in a list guarded by _lock and reported through DeviceConnected and
 * DeviceDisconnected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;
using System.Net;

namespace ObdeTra;

public partial class ManagerPeripheralDevice : ObservableObject, IDisposable
{
    [ObservableProperty]
    private string? _iPAddress;
    [ObservableProperty]
    private int? _port;
    public event EventHandler<DeviceEventArgs>? DeviceConnected;
    public event EventHandler<DeviceEventArgs>? DeviceDisconnected;
    /// <summary>
    /// Keyed by identity string, so a later registration with the same identity overwrites the
    /// entry.
    /// </summary>
    private readonly Dictionary<string, Type> _deviceTypes = [];
    private readonly List<PeripheralDeviceBase> _devices = [];
    private readonly object _lock = new();
    private bool isMonitoring;
    /// <summary>
    /// Addresses and port names held by connected devices. A network type is skipped while the
    /// configured address is listed, so only one network device is attached per address.
    /// </summary>
    private List<string> ipConnected = [];
    private List<string> portConnected = [];
    private SectionMainConfig? config;
    private const string nameSection = "devices";
    private const string keyIPAddress = "ip";
    private const string keyPort = "port";


    /// <summary>
    /// No-op handlers are subscribed so both events always have a listener.
    /// </summary>
    public ManagerPeripheralDevice()
    {
        DeviceConnected += (s, a) => { };
        DeviceDisconnected += (s, a) => { };
        ipConnected = [];
    }

    public void RegisterDeviceTypeMonitoring<T>()
        where T : PeripheralDeviceBase
    {
        // A throwaway instance is made only to read its identity string, then disposed.
        var p = Activator.CreateInstance(typeof(T)) as PeripheralDeviceBase;
        if (p == null)
            return;
        _deviceTypes[p.IdnString] = typeof(T);
        p.Dispose();
    }
    /// <summary>
    /// Runs until StopMonitoring clears the flag, which is checked only between cycles. With delay
    /// 500, each cycle is a CheckPorts pass followed by a 500 ms pause.
    /// </summary>
    public async Task StartMonitoring(int delay = 500)
    {
        isMonitoring = true;
        while (isMonitoring)
        {
            await CheckPorts(delay);
            await Task.Delay(delay);
        }
    }
    public void StopMonitoring()
    {
        isMonitoring = false;
    }
    public void SetConfig(MainConfig mainConfig)
    {
        // Only an address that parses and an integer port are taken from the section. Assigning
        // them also writes them back through the change handlers.
        config = mainConfig.AddSection(nameSection);
        var ip = config.GetValue(keyIPAddress);
        if (System.Net.IPAddress.TryParse(ip, out var iPAddress) && iPAddress is not null)
            IPAddress = ip;
        if (int.TryParse(config.GetValue(keyPort), out int port))
            Port = port;
    }
    async Task<bool> DeviceConnect(PeripheralDeviceBase device)
    {
        // Connect blocks on port I/O, so it runs on the thread pool. A device that fails is
        // disposed rather than kept.
        await Task.Run(() => device.Connect());
        if (device.IsConnected)
        {
            lock (_lock)
                _devices.Add(device);
            DeviceConnected?.Invoke(this, new DeviceEventArgs(device));
            return true;
        }
        device.Dispose();
        return false;
    }
    async Task CheckPorts(int delay = 500)
    {
        List<PeripheralDeviceBase> devices;
        // A snapshot is copied under the lock so the loop can await and remove entries without
        // holding it.
        lock (_lock)
            devices = _devices.ToList();
        foreach (var device in devices)
        {
            if (!device.IsConnected)
            {
                await Task.Run(() => device.Connect());
                if (device.IsConnected)
                    continue;
                // The device that failed its retry is closed and removed, and its address or port
                // name is freed so the probe below may claim it again.
                device.Disconnect();
                lock (_lock)
                    _devices.Remove(device);
                // The address was stored as typed, e.g. "127.1" for 127.0.0.1.
                if (device is NetDeviceBase nD && nD.IPAddress != null)
                    ipConnected.RemoveAll(ip => System.Net.IPAddress.TryParse(ip, out var a) && a.Equals(nD.IPAddress));
                else if (device is ComDeviceBase cD)
                    portConnected.Remove(cD.PortName);
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
            }
            // The pause follows every listed device, connected or not.
            await Task.Delay(delay);
        }

        foreach (var pair in _deviceTypes)
        {
            var deviceType = pair.Value;
            // A fresh instance is made for every registered type on every pass, including types
            // already connected.
            if (Activator.CreateInstance(deviceType) is not PeripheralDeviceBase device)
                continue;
            if (device is NetDeviceBase netDevice)
            {
                if (IPAddress == null)
                    continue;
                if (!Port.HasValue)
                    continue;
                if (ipConnected.Contains(IPAddress))
                    continue;
                if (System.Net.IPAddress.TryParse(IPAddress, out var iP) && iP != null)
                    netDevice.Init(iP, Port.Value);
                if (await DeviceConnect(netDevice))
                    ipConnected.Add(IPAddress);

            }
            else if (device is ComDeviceBase comDevice)
            {
                // Each free port is tried in turn with the same instance, and Init replaces its
                // serial port before each try. The first port whose reply matches is claimed, and
                // the rest are not tried.
                var ports = ComDeviceBase.GetPortNames();
                foreach (var port in ports)
                {
                    if (portConnected.Contains(port))
                        continue;
                    comDevice.Init(port);
                    await Task.Delay(delay);
                    if (await DeviceConnect(comDevice))
                    {
                        portConnected.Add(port);
                        break;
                    }
                }


            }
        }
    }
    /// <summary>
    /// Builds a new list, under the lock, of the tracked devices currently marked connected.
    /// </summary>
    public IReadOnlyList<PeripheralDeviceBase> GetConnectedDevices()
    {
        lock (_lock)
        {
            return [.. _devices.Where(d => d.IsConnected)];
        }
    }

    /// <summary>
    /// Stops the loop at its next check and disposes, and so disconnects, every tracked device.
    /// </summary>
    public void Dispose()
    {
        StopMonitoring();
        lock (_lock)
        {
            foreach (var device in _devices)
                device.Dispose();
            _devices.Clear();
        }
    }

    /// <summary>
    /// Only a parsable address is stored in the config section.
    /// </summary>
    partial void OnIPAddressChanged(string? value)
    {
        if (value == null)
            return;
        if (System.Net.IPAddress.TryParse(IPAddress, out var iPAddress) && iPAddress != null)
            config?.SetValue(keyIPAddress, value);
    }

    /// <summary>
    /// A null port is not written; any other value is stored as its decimal text.
    /// </summary>
    partial void OnPortChanged(int? value)
    {
        if (!value.HasValue)
            return;
        config?.SetValue(keyPort, value?.ToString() ?? "");
    }
}
/// <summary>
/// Carries the device that connected or disconnected.
/// </summary>
public class DeviceEventArgs : EventArgs
{
    public PeripheralDeviceBase Device { get; }
    public DeviceEventArgs(PeripheralDeviceBase device) => Device = device;
}
