using Avalonia.Controls;

namespace SOLBELIA;

/// <summary>
/// Главное окно программы; показывает MainView с DataContext окна (MainViewModel).
/// </summary>
public partial class CustomMainWindow : Window
{
    public CustomMainWindow()
    {
        InitializeComponent();
    }
}
