/*
 * Serial device type recognised by the identity string set below.
 */
namespace ObdeTra;

public class SolbeLia : ComDeviceBase 
{
    public SolbeLia() { _idnString = "Omega,PELVIZA-LF"; }
}
