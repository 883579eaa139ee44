namespace ParnasAdcDac
{
    /// <summary>Frequency resolution of the input spectrum.</summary>
    public enum Resolution
    {
        /// <summary>Normal block length.</summary>
        _1,
        /// <summary>Ten times more samples per block: bins ten times narrower.</summary>
        _10
    }

    /// <summary>Analog output channel of the converter.</summary>
    public enum ChannelOutput { AO0, AO1 }

    /// <summary>Waveform of the analog output.</summary>
    public enum TypeSignal { Sin, Square }

    /// <summary>Voltage range of an output (V).</summary>
    public class LimitRange
    {
        public string Name { get; set; } = "";
        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public override string ToString() => Name;
    }
}
