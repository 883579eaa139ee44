using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;

namespace ObdeTra;

/// <summary>
/// The switches of the devices that the peripheral manager connects: one switch per connected
/// device of a registered type, removed when the device disconnects.
/// </summary>
public partial class ManagerSwitchesViewModel : ObservableObject
{
    public ObservableCollection<SSolbeLia> All { get; } = [];

    [ObservableProperty]
    private bool _allowAutoModeControl = true;
    [ObservableProperty]
    private bool _allowOutput = true;
    [ObservableProperty]
    private string _inputName = "Вход";

    /// <summary>Device type → switch type.</summary>
    private readonly Dictionary<Type, Type> switchTypes = [];
    private readonly bool isLockConnected;

    /// <param name="isLockConnected">A switch that connects is locked for the program.</param>
    public ManagerSwitchesViewModel(ManagerPeripheralDevice managerPeripheralDevice, bool isLockConnected)
    {
        this.isLockConnected = isLockConnected;
        managerPeripheralDevice.DeviceConnected += OnDeviceConnected;
        managerPeripheralDevice.DeviceDisconnected += OnDeviceDisconnected;
    }

    /// <summary>
    /// Devices of the type that T drives get a T from now on.
    /// </summary>
    public void RegisterDeviceTypeMonitoring<T>()
        where T : SSolbeLia, new()
    {
        switchTypes[new T().DeviceType] = typeof(T);
    }

    /// <summary>
    /// The switches keep no settings of their own.
    /// </summary>
    public void SetConfig(MainConfig mainConfig)
    {
    }

    /// <summary>
    /// Each connected switch gets its unlock command.
    /// </summary>
    public void UnlockAll()
    {
        foreach (var s in All.ToList())
            s.Unlock();
    }

    /// <summary>
    /// Unlocks every switch and disconnects it.
    /// </summary>
    public void Release()
    {
        UnlockAll();
        foreach (var s in All.ToList())
            s.Device?.Disconnect();
        ManagerGenerators.OnUiThread(All.Clear);
    }

    private void OnDeviceConnected(object? sender, DeviceEventArgs e)
    {
        if (!switchTypes.TryGetValue(e.Device.GetType(), out var type))
            return;
        var s = (SSolbeLia)Activator.CreateInstance(type)!;
        s.Attach(e.Device);
        if (isLockConnected)
            s.Lock();
        ManagerGenerators.OnUiThread(() => All.Add(s));
    }

    private void OnDeviceDisconnected(object? sender, DeviceEventArgs e)
    {
        ManagerGenerators.OnUiThread(() =>
        {
            var s = All.FirstOrDefault(x => x.Device == e.Device);
            if (s is not null)
                All.Remove(s);
        });
    }
}
