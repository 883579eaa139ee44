using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;

namespace PelvizaBaseControls;

/// <summary>
/// Status strip at the bottom of the main view: the type and the name of the complex, and the
/// reset button of the running method (shown when ResetCommand is set).
/// </summary>
public partial class BottomInfoPanel : UserControl
{
    public static readonly StyledProperty<string> NameComplexProperty =
        AvaloniaProperty.Register<BottomInfoPanel, string>(nameof(NameComplex), "");

    public static readonly StyledProperty<string> NameTypeComplexProperty =
        AvaloniaProperty.Register<BottomInfoPanel, string>(nameof(NameTypeComplex), "");

    public static readonly StyledProperty<ICommand?> ResetCommandProperty =
        AvaloniaProperty.Register<BottomInfoPanel, ICommand?>(nameof(ResetCommand));

    public string NameComplex
    {
        get => GetValue(NameComplexProperty);
        set => SetValue(NameComplexProperty, value);
    }

    public string NameTypeComplex
    {
        get => GetValue(NameTypeComplexProperty);
        set => SetValue(NameTypeComplexProperty, value);
    }

    public ICommand? ResetCommand
    {
        get => GetValue(ResetCommandProperty);
        set => SetValue(ResetCommandProperty, value);
    }

    public BottomInfoPanel()
    {
        InitializeComponent();
    }
}
