using System;
using System.IO;
using Avalonia;
using Avalonia.Headless;
using PelvizaBaseControls;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(SOLBELIA.Tests.TestApp))]
// The program keeps one MainViewModel.Instance: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLBELIA.Tests;

/// <summary>
/// The program's own App (App.axaml with its themes) on the headless platform, with its settings
/// in a fresh temporary folder.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        MainConfig.ConfigsDirectory = Path.Combine(Path.GetTempPath(), "SOLBELIA.Tests", Guid.NewGuid().ToString("N"));
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
