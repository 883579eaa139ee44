using Avalonia.Controls;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка измерителя акустического шума и вибрации (DataContext = MainViewModel).
/// </summary>
public partial class TabNoiseMeterLF : UserControl
{
    public TabNoiseMeterLF()
    {
        InitializeComponent();
    }
}
