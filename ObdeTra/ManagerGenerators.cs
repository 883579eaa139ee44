using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;

namespace ObdeTra;

/// <summary>
/// The generators of the devices that the peripheral manager connects: one generator per
/// connected device of a registered type, removed when the device disconnects.
/// </summary>
public partial class ManagerGenerators : ObservableObject
{
    public ObservableCollection<GSG384> All { get; } = [];

    [ObservableProperty]
    private GSG384? _selected;
    /// <summary>
    /// Shows the choice of following the analyzer's frequency.
    /// </summary>
    [ObservableProperty]
    private bool _allowSynchronizationFrequency = true;
    [ObservableProperty]
    private bool _isSynchronizationFrequency;
    /// <summary>
    /// A generator that connects gets its reference output on. Kept in the config.
    /// </summary>
    [ObservableProperty]
    private bool _isAutoEnableRefOutGeneratorConnected;

    /// <summary>Device type → generator type.</summary>
    private readonly Dictionary<Type, Type> generatorTypes = [];
    private SectionMainConfig? config;
    private const string nameSection = "generators";
    private const string keyAutoEnableRefOut = "auto_ref_out";

    public ManagerGenerators(ManagerPeripheralDevice managerPeripheralDevice)
    {
        managerPeripheralDevice.DeviceConnected += OnDeviceConnected;
        managerPeripheralDevice.DeviceDisconnected += OnDeviceDisconnected;
    }

    /// <summary>
    /// Devices of the type that T drives get a T from now on.
    /// </summary>
    public void RegisterDeviceTypeMonitoring<T>()
        where T : GSG384, new()
    {
        generatorTypes[new T().DeviceType] = typeof(T);
    }

    /// <summary>
    /// Turns every generator's output off.
    /// </summary>
    public void DisableAll()
    {
        foreach (var generator in All.ToList())
            generator.Enable = false;
    }

    public void SetConfig(MainConfig mainConfig)
    {
        config = mainConfig.AddSection(nameSection);
        if (bool.TryParse(config.GetValue(keyAutoEnableRefOut), out bool value))
            IsAutoEnableRefOutGeneratorConnected = value;
    }

    partial void OnIsAutoEnableRefOutGeneratorConnectedChanged(bool value)
    {
        config?.SetValue(keyAutoEnableRefOut, value.ToString());
    }

    private void OnDeviceConnected(object? sender, DeviceEventArgs e)
    {
        if (!generatorTypes.TryGetValue(e.Device.GetType(), out var type))
            return;
        var generator = (GSG384)Activator.CreateInstance(type)!;
        generator.Attach(e.Device);
        if (IsAutoEnableRefOutGeneratorConnected)
            generator.EnableRefOut = true;
        OnUiThread(() =>
        {
            All.Add(generator);
            Selected ??= generator;
        });
    }

    private void OnDeviceDisconnected(object? sender, DeviceEventArgs e)
    {
        OnUiThread(() =>
        {
            var generator = All.FirstOrDefault(g => g.Device == e.Device);
            if (generator is null)
                return;
            generator.Detach();
            All.Remove(generator);
            if (Selected == generator)
                Selected = All.FirstOrDefault();
        });
    }

    /// <summary>
    /// The views bind All and Selected, so they change on the UI thread when there is an
    /// application; without one they change at once.
    /// </summary>
    internal static void OnUiThread(Action action)
    {
        if (Application.Current is null || Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action);
    }
}
