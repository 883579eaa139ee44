/*
 * Serial device type matched when its identity reply contains this string.
 */
namespace ObdeTra;

public class PelvizaHF : ComDeviceBase 
{
    public PelvizaHF() { _idnString = "Omega,PELVIZA-HF"; }
}
