using Avalonia.Controls;
using SOLBELIA.ViewModels;

namespace SOLBELIA;

/// <summary>
/// Измеритель уровней шума и вибрации в октавных полосах.
/// </summary>
public partial class OctaveNoiseMeter : UserControl
{
    /// <summary>
    /// The one view model of the noise meter, shared with MainViewModel.
    /// </summary>
    public static OctaveNoiseMeterViewModel ViewModel { get; set; }

    public OctaveNoiseMeter()
    {
        InitializeComponent();
        DataContext = ViewModel;
    }
}
