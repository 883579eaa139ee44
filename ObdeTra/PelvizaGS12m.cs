namespace ObdeTra;

public class PelvizaGS12m : ComDeviceBase
{
    /// <summary>
    /// Same identity as PelvizaGS12mModulations; if both are registered, the later one replaces the
    /// earlier.
    /// </summary>
    public PelvizaGS12m() { _idnString = "LNS20-1XM-RF"; }
}
