using ParnasAdcDac;
using PelvizaBaseControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ParnasAdcDac.Tests;

public class ConverterTests
{
    /// <summary>A converter type of which no device is present.</summary>
    private class AbsentConverter : AdcDacBase
    {
        public override IEnumerable<LimitRange> OutputLimitRangeList { get; } = new[] { new LimitRange { Maximum = 1 } };
        protected override double MaxSampleRate => 1000;
        protected override IReadOnlyList<string> FindSerialNumbers() => Array.Empty<string>();
        protected override void Open() => throw new InvalidOperationException();
        protected override void Close() { }
        protected override Task<double[]> ReadAsync(int count, double sampleRate, CancellationToken token) => throw new InvalidOperationException();
        protected override void WriteStart(double[] samples, double sampleRate, ChannelOutput channel) { }
        protected override void WriteStop() { }
    }

    /// <summary>
    /// A converter whose input is a steady level taken as the reading of a block begins; the block
    /// ends when the test lets it.
    /// </summary>
    private class SteppedConverter : AbsentConverter
    {
        public double Level;
        public readonly SemaphoreSlim BlockBegun = new SemaphoreSlim(0);
        public readonly SemaphoreSlim BlockEnd = new SemaphoreSlim(0);

        protected override async Task<double[]> ReadAsync(int count, double sampleRate, CancellationToken token)
        {
            double[] samples = Enumerable.Repeat(Level, count).ToArray();
            BlockBegun.Release();
            await BlockEnd.WaitAsync(token);
            return samples;
        }
    }

    private static AdcDacBase StartNi4461(ManagerAdcDac manager)
    {
        manager.DeviceInit<Ni4461>();
        AdcDacBase adc = manager.Selected!;
        // The read task is left running; each test stops it through manager.Release or
        // StopReadAsync.
        adc.StartReadAsync();
        return adc;
    }

    /// <summary>A spectrum from a block read wholly after the settings were made.</summary>
    private static Task<SpectrumEventArgs> NextSpectrumAsync(AdcDacBase adc) =>
        adc.WaitSpectrumAsync().WaitAsync(TimeSpan.FromSeconds(10));

    private static int Peak(SpectrumEventArgs s) => Array.IndexOf(s.Rms, s.Rms.Skip(1).Max());

    [Fact]
    public async Task OutputSine_ShowsAtItsFrequency_InEachUnit()
    {
        var manager = new ManagerAdcDac();
        AdcDacBase adc = StartNi4461(manager);
        adc.OutputFrequency = 1000;
        adc.OutputAmplitude = 1;
        adc.EnableWrite = true;

        // Amplitude 1 V peak is 0.7071 V RMS: 707107 µV, 20·log10(707107) ≈ 116.99 dBµV, and 0.5
        // V² / 50 Ω = 10 mW, or 10 dBm.
        var expected = new (UnitMeasure Unit, double Value, double Tolerance)[]
        {
            (UnitMeasure.mkV, 1e6 / Math.Sqrt(2), 5000),
            (UnitMeasure.dB_mkV, 116.99, 0.05),
            (UnitMeasure.dB_mW, 10.0, 0.05),   // 0.707 V RMS into 50 Ω
        };
        foreach (var (unit, value, tolerance) in expected)
        {
            adc.InputUnitMeasure = unit;
            SpectrumEventArgs s = await NextSpectrumAsync(adc);
            // 1000 Hz must fall on a bin, so StartFrequency + index · BinWidth matches it within
            // 1e-6.
            Assert.Equal(1000, s.StartFrequency + Peak(s) * s.BinWidth, 1e-6);
            Assert.Equal(value, s.Values[Peak(s)], tolerance);
            Assert.Equal(value, s.GetValue(1000), tolerance);
        }
        manager.Release();
    }

    [Fact]
    public async Task BinWidth_FollowsSampleRateAndResolution()
    {
        var manager = new ManagerAdcDac();
        AdcDacBase adc = StartNi4461(manager);
        double autoBin = (await NextSpectrumAsync(adc)).BinWidth;

        adc.InputResolution = Resolution._10;
        Assert.Equal(autoBin / 10, (await NextSpectrumAsync(adc)).BinWidth, 1e-9);

        // Without automatic rate the set rate stays.
        adc.InputResolution = Resolution._1;
        adc.IsAutoSampleRate = false;
        adc.SampleRate = 51200;
        // 51200 / 4096 = 12.5 Hz, so at resolution 1 the transform length is 4096 samples.
        Assert.Equal(51200.0 / 4096, (await NextSpectrumAsync(adc)).BinWidth, 1e-9);
        manager.Release();
    }

    [Fact]
    public async Task NoOutput_LeavesOnlyTheNoiseFloor()
    {
        var manager = new ManagerAdcDac();
        AdcDacBase adc = StartNi4461(manager);
        adc.OutputFrequency = 1000;
        adc.EnableWrite = true;
        // The output is started and then stopped, so only the noise floor should be left, below 5
        // µV.
        await adc.StopWriteAsync();
        adc.InputUnitMeasure = UnitMeasure.mkV;
        SpectrumEventArgs s = await NextSpectrumAsync(adc);
        Assert.True(s.Values.Max() < 5, $"max {s.Values.Max()} µV");
        manager.Release();
    }

    [Fact]
    public async Task Output_SquareWithOffset_IsClippedToItsRange()
    {
        var manager = new ManagerAdcDac();
        AdcDacBase adc = StartNi4461(manager);
        adc.OutputLimitRange = adc.OutputLimitRangeList.Single(r => r.Maximum == 1);
        adc.OutputSignal = TypeSignal.Square;
        adc.OutputFrequency = 1000;
        adc.OutputOffset = 0.5;
        adc.OutputAmplitude = 1;     // +1.5 V is clipped to +1 V: the wave runs from -0.5 to +1 V
        adc.EnableWrite = true;
        SpectrumEventArgs s = await NextSpectrumAsync(adc);
        Assert.Equal(0.25, s.Rms[0], 0.01);
        // The clipped wave swings 0.75 V either side of its 0.25 V mean. A square's fundamental is
        // 4·0.75/π peak ≈ 0.955 V, or ≈ 0.675 V RMS, and its third harmonic is a third of that.
        Assert.Equal(0.75 * 4 / Math.PI / Math.Sqrt(2), s.Rms[Peak(s)], 0.01);
        Assert.Equal(s.Rms[Peak(s)] / 3, s.Rms[3 * Peak(s)], 0.01);
        manager.Release();
    }

    [Fact]
    public async Task CalibrationMicrophone_SetsSensitivityToToneLevel_KeptInConfig()
    {
        MainConfig.ConfigsDirectory = Directory.CreateTempSubdirectory().FullName;
        var manager = new ManagerAdcDac();
        manager.SetConfig(new MainConfig());
        AdcDacBase adc = StartNi4461(manager);
        // A 1 Pa tone heard by a microphone of 40 mV/Pa.
        adc.OutputFrequency = 1000;
        // 0.040·√2 V peak is 40 mV RMS, so a 1 Pa tone yields 40 mV/Pa.
        adc.OutputAmplitude = 0.040 * Math.Sqrt(2);
        adc.EnableWrite = true;

        Task calibration = adc.CalibrationMicrophoneAsync();
        // The flag is set when the call returns, before its task completes, and cleared when it
        // completes.
        Assert.True(adc.IsCalibrationMicrophone);
        await calibration.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(adc.IsCalibrationMicrophone);
        Assert.Equal(40, adc.SensitivityMicrophone, 0.2);
        manager.Release();

        // A new manager with the same config directory must restore the sensitivity.
        var next = new ManagerAdcDac();
        next.SetConfig(new MainConfig());
        next.DeviceInit<Ni4461>();
        Assert.Equal(adc.SensitivityMicrophone, next.Selected!.SensitivityMicrophone);
        next.Release();
    }

    [Fact]
    public async Task WaitSpectrum_PassesOverTheBlockBeingReadAtTheCall()
    {
        var adc = new SteppedConverter();
        adc.StartReadAsync();
        // Block 1 has begun with Level 0. Level is then set to 1, so only block 2 holds ones. The
        // wait starts during block 1, and its result must be block 2's spectrum (DC 1), not block
        // 1's zeros.
        await adc.BlockBegun.WaitAsync();
        adc.Level = 1;
        Task<SpectrumEventArgs> wait = adc.WaitSpectrumAsync();
        adc.BlockEnd.Release();
        await adc.BlockBegun.WaitAsync();
        adc.BlockEnd.Release();
        Assert.Equal(1, (await wait.WaitAsync(TimeSpan.FromSeconds(10))).Rms[0], 1e-9);
        await adc.StopReadAsync();
    }

    [Fact]
    public void NoiseLevel_IsTheMeanLinePowerPerHertz_WithoutTheDcLine()
    {
        // 1 mV in every line, 10 V at DC, 11 mV at 500 Hz; lines 10 Hz wide: 1e-6 V² / 50 Ω / 1 mW / 15 Hz.
        double[] rms = Enumerable.Repeat(1e-3, 100).ToArray();
        rms[0] = 10;
        rms[50] = 11e-3;
        SpectrumEventArgs spectrum = new SpectrumEventArgs(rms, 10, 0, UnitMeasure.dB_mW);
        double flat = 10 * Math.Log10(1e-6 / 50 / 1e-3 / 15);
        Assert.Equal(flat, spectrum.GetNoiseLevel(0), 9);
        Assert.Equal(flat, spectrum.GetNoiseLevel(2000), 9);
        // The eleven lines from 480 to 580 Hz hold the 500 Hz one: (121 + 10) / 11 times the power of one.
        Assert.Equal(flat + 10 * Math.Log10(131.0 / 11), spectrum.GetNoiseLevel(530), 9);
        // At 560 Hz the eleven lines from 510 to 610 Hz leave out the 500 Hz line, so the level is
        // flat again.
        Assert.Equal(flat, spectrum.GetNoiseLevel(560), 9);
    }

    [Fact]
    public void DeviceInit_WithNoDevicePresent_AddsNone()
    {
        var manager = new ManagerAdcDac();
        // Detection finds no serial numbers, so nothing is added or selected, and the throwing
        // Open is never reached.
        manager.DeviceInit<AbsentConverter>(false);
        Assert.Empty(manager.All);
        Assert.Null(manager.Selected);
    }
}
