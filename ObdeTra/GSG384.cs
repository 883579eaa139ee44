using CommunityToolkit.Mvvm.ComponentModel;

namespace ObdeTra;

/// <summary>
/// Request for the LF signal that a converter output makes for a generator's modulation input.
/// The handler sets <see cref="IsTurn"/> when a converter took the request.
/// </summary>
public class UpdateDacArgs : EventArgs
{
    public bool Enable { get; set; }
    /// <summary>Hz.</summary>
    public double Frequency { get; set; }
    /// <summary>V peak.</summary>
    public double Amplitude { get; set; }
    /// <summary>V.</summary>
    public double Offset { get; set; }
    /// <summary>Converter output: 0 is AO0, any other value AO1.</summary>
    public int Channel { get; set; }
    /// <summary>Sine when true, square otherwise.</summary>
    public bool IsSin { get; set; }
    public bool IsTurn { get; set; }
}

/// <summary>
/// Modulation type of a generator; <see cref="Code"/> is the instrument's value for it.
/// </summary>
public record TypeModulationItem(string Name, int Code);

/// <summary>
/// Generator over an SG384 instrument. Each change is sent with the SG384 remote command and the
/// value read back is kept. The modulating LF comes into the instrument's external modulation
/// input from a converter output, requested through <see cref="UpdateDac"/>.
/// </summary>
public partial class GSG384 : ObservableObject
{
    /// <summary>
    /// Raised when the LF modulating signal has to start, change or stop.
    /// </summary>
    public static event EventHandler<UpdateDacArgs>? UpdateDac;

    private const string commandFrequency = "FREQ";
    private const string commandLevelRf = "AMPR";
    private const string commandLevelBnc = "AMPL";
    private const string commandEnableRf = "ENBR";
    private const string commandEnableBnc = "ENBL";
    private const string commandModulation = "MODL";
    private const string commandTypeModulation = "TYPE";
    private const string commandFunctionModulation = "MFNC";
    private const string commandDepthAm = "ADEP";
    private const string commandDeviationFm = "FDEV";
    /// <summary>Timebase: 3 is the external 10 MHz reference, 1 the internal OCXO.</summary>
    private const string commandTimebase = "TIMB";
    /// <summary>Rear-panel clock output.</summary>
    private const string commandRefOut = "ENBC";
    /// <summary>MFNC value of the external modulation input.</summary>
    private const int functionExternal = 5;
    /// <summary>The type-N output starts at this frequency; below it the BNC output is used.</summary>
    private const double rfMinimumFrequency = 950e3;
    /// <summary>V peak at the external modulation input for full depth or deviation.</summary>
    private const double externalModulationAmplitude = 1;

    public SG384? Device { get; private set; }
    /// <summary>Type of the device this generator drives.</summary>
    public virtual Type DeviceType => typeof(SG384);

    [ObservableProperty]
    private string _name = "SG384";

    [ObservableProperty]
    private double _frequency = 100e6;
    public double FrequencyMinimum { get; set; } = 0;
    public double FrequencyMaximum { get; set; } = 4.05e9;

    [ObservableProperty]
    private double _level = -30;
    [ObservableProperty]
    private double _levelMinimum = -110;
    [ObservableProperty]
    private double _levelMaximum = 16.5;

    [ObservableProperty]
    private bool _enable;

    /// <summary>Output turned on this many ms after Enable when IsEnableDelay.</summary>
    [ObservableProperty]
    private bool _isEnableDelay;
    [ObservableProperty]
    private double _delay;
    public double DelayMinimum { get; set; } = 0;
    public double DelayMaximum { get; set; } = 60_000;

    public IReadOnlyList<TypeModulationItem> TypeModulationList { get; } = [new("AM", 0), new("FM", 1)];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAvailableDepthModulation), nameof(IsAvailableDeviationModulation))]
    private TypeModulationItem _typeModulation;

    /// <summary>Hz, made by the converter output.</summary>
    [ObservableProperty]
    private double? _frequencyModulation = 1000;
    public double FrequencyModulationMinimum { get; set; } = 1;
    public double FrequencyModulationMaximum { get; set; } = 50_000;

    public bool IsAvailableDepthModulation => TypeModulation.Code == 0;
    /// <summary>AM depth, %.</summary>
    [ObservableProperty]
    private double _depthModulation = 50;
    public double DepthModulationMinimum { get; set; } = 0;
    public double DepthModulationMaximum { get; set; } = 100;

    public bool IsAvailableDeviationModulation => TypeModulation.Code == 1;
    /// <summary>FM deviation, Hz.</summary>
    [ObservableProperty]
    private double _deviationModulation = 10e3;
    public double DeviationModulationMinimum { get; set; } = 0.1;
    public double DeviationModulationMaximum { get; set; } = 32e6;

    [ObservableProperty]
    private bool _enableModulation;

    [ObservableProperty]
    private bool _enableRefIn;
    [ObservableProperty]
    private bool _enableRefOut;

    private bool applying;
    private bool? lastRfOutput;
    private bool isDacOn;

    public GSG384()
    {
        _typeModulation = TypeModulationList[0];
    }

    /// <summary>
    /// Takes the connected device and sets it to this generator's values, outputs and modulation off.
    /// </summary>
    internal void Attach(PeripheralDeviceBase device)
    {
        Device = (SG384)device;
        Name = $"SG384 {Device.IPAddress}:{Device.Port}";
        Apply(() =>
        {
            Frequency = Device.SetParameters(commandFrequency, Frequency);
            UpdateOutput();
            EnableModulation = Device.SetParameters(commandModulation, false);
        });
    }

    /// <summary>
    /// The device is gone: a running LF signal is stopped.
    /// </summary>
    internal void Detach()
    {
        Device = null;
        Enable = false;
        EnableModulation = false;
        UpdateModulationSignal();
    }

    /// <summary>
    /// Runs a send unless one is running (a read-back value set inside is not sent again) or
    /// there is no device.
    /// </summary>
    private void Apply(Action send)
    {
        if (applying || Device is null)
            return;
        applying = true;
        try
        {
            send();
        }
        finally
        {
            applying = false;
        }
    }

    private bool IsRfOutput => Frequency >= rfMinimumFrequency;

    /// <summary>
    /// When the frequency moves to the other output, the level goes to that output within its
    /// range, the former output is switched off and the new one takes the Enable state.
    /// </summary>
    private void UpdateOutput()
    {
        if (lastRfOutput == IsRfOutput)
            return;
        lastRfOutput = IsRfOutput;
        LevelMinimum = IsRfOutput ? -110 : -47;
        LevelMaximum = IsRfOutput ? 16.5 : 13;
        Level = Device!.SetParameters(IsRfOutput ? commandLevelRf : commandLevelBnc, Math.Clamp(Level, LevelMinimum, LevelMaximum));
        Device.SetParameters(IsRfOutput ? commandEnableBnc : commandEnableRf, false);
        Enable = Device.SetParameters(IsRfOutput ? commandEnableRf : commandEnableBnc, Enable);
    }

    partial void OnFrequencyChanged(double value) => Apply(() =>
    {
        Frequency = Device!.SetParameters(commandFrequency, value);
        UpdateOutput();
    });

    partial void OnLevelChanged(double value) =>
        Apply(() => Level = Device!.SetParameters(IsRfOutput ? commandLevelRf : commandLevelBnc, value));

    partial void OnEnableChanged(bool value)
    {
        if (value && IsEnableDelay && Delay > 0 && !applying)
        {
            _ = EnableAfterDelayAsync();
            return;
        }
        Apply(SendEnable);
    }

    private async Task EnableAfterDelayAsync()
    {
        await Task.Delay(TimeSpan.FromMilliseconds(Delay));
        if (Enable)
            Apply(SendEnable);
    }

    private void SendEnable()
    {
        Enable = Device!.SetParameters(IsRfOutput ? commandEnableRf : commandEnableBnc, Enable);
        UpdateModulationSignal();
    }

    partial void OnEnableModulationChanged(bool value) => Apply(() =>
    {
        if (value)
            SendModulationSettings();
        EnableModulation = Device!.SetParameters(commandModulation, value);
        UpdateModulationSignal();
    });

    partial void OnTypeModulationChanged(TypeModulationItem value) => Apply(SendModulationSettings);

    partial void OnFrequencyModulationChanged(double? value) => Apply(UpdateModulationSignal);

    partial void OnDepthModulationChanged(double value) =>
        Apply(() => DepthModulation = Device!.SetParameters(commandDepthAm, value));

    partial void OnDeviationModulationChanged(double value) =>
        Apply(() => DeviationModulation = Device!.SetParameters(commandDeviationFm, value));

    partial void OnEnableRefInChanged(bool value) =>
        Apply(() => EnableRefIn = Device!.SetParameters(commandTimebase, value, "3", "1"));

    partial void OnEnableRefOutChanged(bool value) =>
        Apply(() => EnableRefOut = Device!.SetParameters(commandRefOut, value));

    /// <summary>
    /// Modulation type, the external input as its source, and the depth (AM) or deviation (FM).
    /// </summary>
    private void SendModulationSettings()
    {
        int code = Device!.SetParameters(commandTypeModulation, TypeModulation.Code);
        TypeModulation = TypeModulationList.FirstOrDefault(t => t.Code == code) ?? TypeModulation;
        Device.SetParameters(commandFunctionModulation, functionExternal);
        if (IsAvailableDepthModulation)
            DepthModulation = Device.SetParameters(commandDepthAm, DepthModulation);
        else
            DeviationModulation = Device.SetParameters(commandDeviationFm, DeviationModulation);
    }

    /// <summary>
    /// The LF is wanted while the output and the modulation are on. A request no converter takes
    /// leaves the modulation off on the instrument.
    /// </summary>
    private void UpdateModulationSignal()
    {
        bool on = Enable && EnableModulation && FrequencyModulation.HasValue;
        if (!on && !isDacOn)
            return;
        var args = new UpdateDacArgs
        {
            Enable = on,
            Frequency = FrequencyModulation ?? 0,
            Amplitude = externalModulationAmplitude,
            Offset = 0,
            Channel = 0,
            IsSin = true,
        };
        UpdateDac?.Invoke(this, args);
        isDacOn = on && args.IsTurn;
        if (on && !args.IsTurn)
            EnableModulation = Device?.SetParameters(commandModulation, false) ?? false;
    }
}
