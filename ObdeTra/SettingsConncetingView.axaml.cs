using Avalonia.Controls;

namespace ObdeTra;

/// <summary>
/// Address and port of the network generators (DataContext: ManagerPeripheralDevice), with the
/// reference-clock settings of the generators under them.
/// </summary>
public partial class SettingsConncetingView : UserControl
{
    private ManagerGenerators? generators;

    /// <summary>
    /// Data context of the reference-clock settings.
    /// </summary>
    public ManagerGenerators? Generators
    {
        get => generators;
        set
        {
            generators = value;
            settingsRefClock.DataContext = value;
        }
    }

    public SettingsConncetingView()
    {
        InitializeComponent();
    }
}
