/*
 * Serial device type sharing the identity string set by PelvizaGS12m.
 */
namespace ObdeTra;

public class PelvizaGS12mModulations : PelvizaGS12m 
{
    public PelvizaGS12mModulations() { _idnString = "LNS20-1XM-RF"; }
}
