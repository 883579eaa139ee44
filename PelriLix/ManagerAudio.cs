using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelvizaBaseControls;

namespace PelriLix;

/// <summary>
/// The sound-card LF generators, one for each output device; DataContext of GeneratorLfView.
/// </summary>
public partial class ManagerAudio : ObservableObject
{
    public ObservableCollection<AudioGenerator> All { get; } = [];

    [ObservableProperty]
    private AudioGenerator? _selectedGenerator;

    private SectionMainConfig? config;
    private const string nameSection = "audio";
    private const string keyFrequency = "frequency";
    private const string keyLevel = "level";

    public ManagerAudio()
    {
        Update();
    }

    /// <summary>
    /// Lists the output devices again. A device still present keeps its generator (and its
    /// settings and output); a generator whose device is gone is switched off and removed. The
    /// selection stays where its device is still there, else the first generator is selected.
    /// </summary>
    [RelayCommand]
    private void Update()
    {
        var devices = SoundCard.GetOutputDevices();
        foreach (var generator in All.Where(g => !devices.Contains(g.Name)).ToList())
        {
            generator.Enable = false;
            generator.PropertyChanged -= GeneratorPropertyChanged;
            All.Remove(generator);
        }
        foreach (var device in devices)
        {
            if (All.Any(g => g.Name == device))
                continue;
            var generator = new AudioGenerator(device);
            generator.PropertyChanged += GeneratorPropertyChanged;
            All.Add(generator);
        }
        if (SelectedGenerator is null || !All.Contains(SelectedGenerator))
            SelectedGenerator = All.FirstOrDefault();
    }

    /// <summary>
    /// Switches every generator off.
    /// </summary>
    public void DisableAllDevice()
    {
        foreach (var generator in All)
            generator.Enable = false;
    }

    /// <summary>
    /// Restores the last frequency and level of the selected generator; later changes of the
    /// selected generator are kept in the config.
    /// </summary>
    public void SetConfig(MainConfig mainConfig)
    {
        var section = mainConfig.AddSection(nameSection);
        if (SelectedGenerator is not null)
        {
            if (double.TryParse(section.GetValue(keyFrequency), NumberStyles.Float, CultureInfo.InvariantCulture, out double frequency))
                SelectedGenerator.Frequency = frequency;
            if (double.TryParse(section.GetValue(keyLevel), NumberStyles.Float, CultureInfo.InvariantCulture, out double level))
                SelectedGenerator.Level = level;
        }
        // Set after restoring, so the restored values are not written back.
        config = section;
    }

    private void GeneratorPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender != SelectedGenerator || sender is not AudioGenerator generator)
            return;
        if (e.PropertyName == nameof(AudioGenerator.Frequency))
            config?.SetValue(keyFrequency, generator.Frequency.ToString(CultureInfo.InvariantCulture));
        else if (e.PropertyName == nameof(AudioGenerator.Level))
            config?.SetValue(keyLevel, generator.Level.ToString(CultureInfo.InvariantCulture));
    }
}
