// Stand-in for the hardware protection key (the dongle read through the maker's key driver).
// No key can be had here, so this stand-in never finds one: IsFindKey and IsInit stay false
// and every read returns empty text. The program then takes its own no-key path.
namespace PelvizaBaseControls;

public class ControlKey
{
    /// <summary>True when a key was found; never, here.</summary>
    public bool IsFindKey { get; }

    /// <summary>True when the key was opened and read; never, here.</summary>
    public bool IsInit { get; }

    /// <summary>Program type written in the key; empty without a key.</summary>
    public string GetTypeProgramm() => "";

    /// <summary>Text of length characters at the key address; empty without a key.</summary>
    public string GetValue(uint address, int length) => "";
}
