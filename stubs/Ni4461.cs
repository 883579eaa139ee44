// Stand-in for the NI USB-4461 converter (driver and device): one device, always present,
// input looped back from its output (see LoopbackConverter).
using System.Collections.Generic;

namespace ParnasAdcDac
{
    /// <summary>NI USB-4461 stand-in.</summary>
    public class Ni4461 : LoopbackConverter
    {
        public Ni4461()
        {
            Name = "NI USB-4461";
        }

        protected override double MaxSampleRate => 204800;

        protected override IReadOnlyList<string> FindSerialNumbers() => new[] { "1A2B3C4" };
    }
}
