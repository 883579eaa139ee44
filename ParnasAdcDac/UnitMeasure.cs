using System;

namespace ParnasAdcDac
{
    /// <summary>
    /// Unit of the spectrum values. Spectrum values are RMS levels per bin.
    /// </summary>
    public sealed class UnitMeasure
    {
        /// <summary>Reference resistance for the power units, Ω.</summary>
        internal const double ReferenceResistance = 50;

        private readonly Func<double, double> fromRms;

        private UnitMeasure(string name, Func<double, double> fromRms)
        {
            Name = name;
            this.fromRms = fromRms;
        }

        /// <summary>Name of the unit shown on the chart axis.</summary>
        public string Name { get; }

        /// <summary>Microvolts RMS.</summary>
        public static readonly UnitMeasure mkV = new UnitMeasure("мкВ", v => v * 1e6);

        /// <summary>Decibels relative to 1 µV RMS.</summary>
        public static readonly UnitMeasure dB_mkV = new UnitMeasure("дБ(мкВ)", v => 20 * Math.Log10(v * 1e6));

        /// <summary>Decibels relative to 1 mW into <see cref="ReferenceResistance"/>.</summary>
        public static readonly UnitMeasure dB_mW = new UnitMeasure("дБ(мВт)", v => 10 * Math.Log10(v * v / ReferenceResistance / 1e-3));

        /// <summary>Converts an RMS voltage (V) to this unit.</summary>
        internal double FromRms(double volts) => fromRms(volts);

        public override string ToString() => Name;
    }
}
