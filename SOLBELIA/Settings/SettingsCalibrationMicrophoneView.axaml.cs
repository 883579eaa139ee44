using Avalonia.Controls;

namespace SOLBELIA;

/// <summary>
/// Калибровка микрофона: чувствительность выбранного преобразователя и её калибровка (DataContext = ManagerAdcDac).
/// </summary>
public partial class SettingsCalibrationMicrophoneView : UserControl
{
    public SettingsCalibrationMicrophoneView()
    {
        InitializeComponent();
    }
}
