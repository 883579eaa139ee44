using Avalonia;
using Avalonia.Controls;
using System.Collections.ObjectModel;

namespace SOLBELIA;

/// <summary>
/// Окно настроек: список страниц слева, выбранная страница справа.
/// </summary>
public partial class MainSettingsView : UserControl
{
    public static readonly StyledProperty<ObservableCollection<SettingsViewModel>> AllSettingsProperty =
        AvaloniaProperty.Register<MainSettingsView, ObservableCollection<SettingsViewModel>>(nameof(AllSettings));

    public static readonly StyledProperty<SettingsViewModel?> SelectedSettingProperty =
        AvaloniaProperty.Register<MainSettingsView, SettingsViewModel?>(nameof(SelectedSetting));

    public MainSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Все страницы настроек.
    /// </summary>
    public ObservableCollection<SettingsViewModel> AllSettings
    {
        get => GetValue(AllSettingsProperty);
        set => SetValue(AllSettingsProperty, value);
    }

    /// <summary>
    /// Показываемая страница.
    /// </summary>
    public SettingsViewModel? SelectedSetting
    {
        get => GetValue(SelectedSettingProperty);
        set => SetValue(SelectedSettingProperty, value);
    }
}
