using CommunityToolkit.Mvvm.ComponentModel;

namespace ObdeTra;

/// <summary>
/// Switch over a SolbeLia device. While locked, the switch is controlled by the program only.
/// </summary>
public partial class SSolbeLia : ObservableObject
{
    /// <summary>Lock command: "LOCK 1" locks, "LOCK 0" unlocks, "LOCK?" reads the state.</summary>
    private const string commandLock = "LOCK";

    public SolbeLia? Device { get; private set; }
    /// <summary>Type of the device this switch drives.</summary>
    public virtual Type DeviceType => typeof(SolbeLia);

    [ObservableProperty]
    private string _name = "SolbeLia";
    [ObservableProperty]
    private bool _isLock;

    internal void Attach(PeripheralDeviceBase device)
    {
        Device = (SolbeLia)device;
        Name = $"SolbeLia {Device.PortName}";
    }

    internal void Lock() => IsLock = Device?.SetParameters(commandLock, true) ?? false;

    internal void Unlock() => IsLock = Device?.SetParameters(commandLock, false) ?? false;
}
