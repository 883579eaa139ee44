using Avalonia.Controls;

namespace SOLBELIA.Tabs;

/// <summary>
/// Кнопки «Пуск», «Авто» и «Стоп» метода (DataContext = ButtonsStartStopViewModel).
/// </summary>
public partial class ButtonsStartStopView : UserControl
{
    public ButtonsStartStopView()
    {
        InitializeComponent();
    }
}
