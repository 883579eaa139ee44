using Avalonia.Controls;

namespace SOLBELIA;

/// <summary>
/// Калибровка вибродатчика: чувствительность выбранного преобразователя и её калибровка (DataContext = ManagerAdcDac).
/// </summary>
public partial class SettingsCalibrationVibrationSensorView : UserControl
{
    public SettingsCalibrationVibrationSensorView()
    {
        InitializeComponent();
    }
}
