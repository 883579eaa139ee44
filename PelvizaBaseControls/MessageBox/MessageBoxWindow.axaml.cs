using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace PelvizaBaseControls.MessageBox;

/// <summary>
/// Message, question and panel dialogs. Each is modal to the program's active window (the splash
/// screen at start); with no window to own it, it is shown on its own and awaited until closed.
/// The answer is true for Yes and OK, false for No, Cancel, Close and closing the window.
/// </summary>
public partial class MessageBoxWindow : Window
{
    private bool result;

    public MessageBoxWindow()
    {
        InitializeComponent();
    }

    private MessageBoxWindow(object content, string title, TypeButtonsMessageBox buttons) : this()
    {
        Title = title;
        contentHost.Content = content;
        buttonOk.IsVisible = buttons is TypeButtonsMessageBox.Ok or TypeButtonsMessageBox.OkCancel;
        buttonCancel.IsVisible = buttons == TypeButtonsMessageBox.OkCancel;
        buttonYes.IsVisible = buttonNo.IsVisible = buttons == TypeButtonsMessageBox.YesNo;
        buttonClose.IsVisible = buttons == TypeButtonsMessageBox.Close;
        // The shown control is handed back when the window closes, so it can be shown again.
        Closed += (_, _) => contentHost.Content = null;
    }

    /// <summary>
    /// Shows an error message with an OK button.
    /// </summary>
    public static Task ShowError(string message) =>
        ShowAsync(new MessageBoxWindow(MessageText(message), "Ошибка", TypeButtonsMessageBox.Ok));

    /// <summary>
    /// Asks a Yes/No question; true for Yes.
    /// </summary>
    public static Task<bool> ShowQuestion(string message, string title) =>
        ShowAsync(new MessageBoxWindow(MessageText(message), title, TypeButtonsMessageBox.YesNo));

    /// <summary>
    /// Shows the control in a dialog of the given size with the given buttons; true for OK (or Yes).
    /// </summary>
    public static Task<bool> ShowPanel(Control content, string title, TypeButtonsMessageBox buttons,
        double width, double height, bool canResize)
    {
        MessageBoxWindow window = new(content, title, buttons)
        {
            SizeToContent = SizeToContent.Manual,
            Width = width,
            Height = height,
            CanResize = canResize
        };
        return ShowAsync(window);
    }

    private static TextBlock MessageText(string message) => new()
    {
        Text = message,
        TextWrapping = TextWrapping.Wrap,
        MaxWidth = 500,
        VerticalAlignment = VerticalAlignment.Center
    };

    private static async Task<bool> ShowAsync(MessageBoxWindow window)
    {
        Window? owner = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
            ? FileTools.GetActiveWindow(desktop)
            : null;
        if (owner != null)
        {
            await window.ShowDialog(owner);
        }
        else
        {
            TaskCompletionSource closed = new();
            window.Closed += (_, _) => closed.TrySetResult();
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
            await closed.Task;
        }
        return window.result;
    }

    private void OnTrueClick(object? sender, RoutedEventArgs e)
    {
        result = true;
        Close();
    }

    private void OnFalseClick(object? sender, RoutedEventArgs e)
    {
        result = false;
        Close();
    }
}
