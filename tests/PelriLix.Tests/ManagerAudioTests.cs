using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using ParnasAdcDac;
using PelvizaBaseControls;
using Xunit;

namespace PelriLix.Tests;

// One class: the sound card is shared, so these tests must not run in parallel.
public class ManagerAudioTests
{
    // The second spectrum after a change holds only samples read after it.
    private static async Task<double> LevelAt(AdcDacBase adc, double frequency)
    {
        await adc.WaitSpectrumAsync();
        // The first awaited spectrum may hold samples from before the change; only the second is
        // used.
        return (await adc.WaitSpectrumAsync()).GetValue(frequency);
    }

    [AvaloniaFact]
    public async Task GeneratorSwitchedOnInViewPlaysItsToneIntoConverter()
    {
        var audio = new ManagerAudio();
        var view = new GeneratorLfView { DataContext = audio };
        new Window { Content = view }.Show();
        var generator = audio.SelectedGenerator!;
        generator.Frequency = 400;
        generator.Level = 50;
        var toggle = ((StackPanel)view.Content!).Children.OfType<ToggleButton>().Single();
        // Checking the toggle in the view must switch the generator model on.
        toggle.SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        Assert.True(generator.Enable);

        var converters = new ManagerAdcDac();
        converters.DeviceInit<Ni4461>(false);
        var adc = converters.Selected!;
        adc.InputUnitMeasure = UnitMeasure.dB_mkV;
        _ = adc.StartReadAsync();
        try
        {
            double half = await LevelAt(adc, 400);
            // 50 % of the 1 V peak full scale: 0.5 / √2 V RMS.
            Assert.InRange(half, 20 * Math.Log10(0.5 / Math.Sqrt(2) * 1e6) - 1, 20 * Math.Log10(0.5 / Math.Sqrt(2) * 1e6) + 1);
            generator.Level = 25;
            double quarter = await LevelAt(adc, 400);
            // Halving the level halves the amplitude: 20·log10(2) ≈ 6.02 dB, checked within
            // 5.5..6.5.
            Assert.InRange(half - quarter, 5.5, 6.5);

            audio.DisableAllDevice();
            Assert.False(toggle.IsChecked);
            // After DisableAllDevice the toggle clears and the tone falls by more than 40 dB.
            Assert.True(quarter - await LevelAt(adc, 400) > 40);
        }
        finally
        {
            // The sound card is static, so the tone is stopped even when an assertion fails.
            audio.DisableAllDevice();
            await adc.StopReadAsync();
            converters.Release();
        }
    }

    [Fact]
    public void UpdateKeepsGeneratorWhoseDeviceIsStillListed()
    {
        var audio = new ManagerAudio();
        var generator = audio.SelectedGenerator!;
        generator.Frequency = 400;
        generator.Enable = true;
        // Update must keep the same generator object, with its frequency and on state, when its
        // device is still listed.
        audio.UpdateCommand.Execute(null);
        Assert.Same(generator, audio.SelectedGenerator);
        Assert.Equal(SoundCard.GetOutputDevices().Count, audio.All.Count);
        Assert.True(generator.Enable);
        Assert.Equal(400, generator.Frequency);

        audio.SelectedGenerator = null;
        // With nothing selected, Update selects the first generator.
        audio.UpdateCommand.Execute(null);
        Assert.Same(audio.All[0], audio.SelectedGenerator);
        audio.DisableAllDevice();
    }

    [Fact]
    public void SelectedGeneratorSettingsAreKeptInConfig()
    {
        // A fresh config directory means the second manager reads only what the first saved.
        MainConfig.ConfigsDirectory = Directory.CreateTempSubdirectory().FullName;
        var first = new ManagerAudio();
        first.SetConfig(new MainConfig());
        first.SelectedGenerator!.Frequency = 400;
        first.SelectedGenerator.Level = 25;

        var next = new ManagerAudio();
        next.SetConfig(new MainConfig());
        Assert.Equal(400, next.SelectedGenerator!.Frequency);
        Assert.Equal(25, next.SelectedGenerator.Level);
    }
}
