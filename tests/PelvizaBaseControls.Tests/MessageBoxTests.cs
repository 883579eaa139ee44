/*
 * Checks that the question box opens as a window owned by the desktop lifetime's main window, and
 * that its answer task completes with true when Yes is clicked.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using PelvizaBaseControls.MessageBox;
using Xunit;

namespace PelvizaBaseControls.Tests;

public class MessageBoxTests
{
    [AvaloniaFact]
    public async Task ShowQuestion_IsModalToTheOpenWindowAndYesGivesTrue()
    {
        var lifetime = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
        Window splash = new();
        lifetime.MainWindow = splash;
        splash.Show();
        Task<bool> answer = MessageBoxWindow.ShowQuestion("Запустить демо режим?", "Демо");
        // Runs the queued UI work so the dialog is open before the owner's windows are inspected.
        Dispatcher.UIThread.RunJobs();

        MessageBoxWindow box = splash.OwnedWindows.OfType<MessageBoxWindow>().Single();
        Assert.Same(splash, box.Owner);
        Assert.False(answer.IsCompleted);
        // Raising Click on the button named buttonYes acts as the user's press and completes the
        // answer task.
        box.FindControl<Button>("buttonYes")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(await answer);
        // Closes the window and clears MainWindow so the desktop lifetime carries no window into
        // later tests.
        splash.Close();
        lifetime.MainWindow = null;
    }
}
