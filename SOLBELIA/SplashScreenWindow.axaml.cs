using Avalonia.Controls;

namespace SOLBELIA;

/// <summary>
/// Заставка, видимая во время проверки ключа и поиска приборов.
/// </summary>
public partial class SplashScreenWindow : Window
{
    public SplashScreenWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Название комплекса.
    /// </summary>
    public string NameComplex
    {
        get => textBlockNameComplex.Text ?? "";
        set => textBlockNameComplex.Text = value;
    }
}
