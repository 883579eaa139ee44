using CommunityToolkit.Mvvm.ComponentModel;

namespace PelriLix;

/// <summary>
/// LF generator on one sound-card output device. While Enable is on it plays a sine of Frequency
/// (Hz) and Level (% of the full scale) on its device; a change of either applies at once.
/// </summary>
public partial class AudioGenerator : ObservableObject
{
    /// <summary>
    /// Name of the sound-card output device the generator plays on.
    /// </summary>
    public string Name { get; }

    [ObservableProperty]
    private double _frequency = 1000;
    [ObservableProperty]
    private double _frequencyMinimum = 20;
    [ObservableProperty]
    private double _frequencyMaximum = 20000;

    [ObservableProperty]
    private double _level = 50;
    [ObservableProperty]
    private double _levelMinimum = 0;
    [ObservableProperty]
    private double _levelMaximum = 100;

    [ObservableProperty]
    private bool _enable;

    public AudioGenerator(string name)
    {
        Name = name;
    }

    partial void OnFrequencyChanged(double value) => Apply();
    partial void OnLevelChanged(double value) => Apply();
    partial void OnEnableChanged(bool value) => Apply();

    /// <summary>
    /// Plays the current frequency and level on the device while enabled, otherwise stops it.
    /// </summary>
    private void Apply()
    {
        if (Enable)
            SoundCard.Play(Name, Frequency, Level / 100);
        else
            SoundCard.Stop(Name);
    }
}
