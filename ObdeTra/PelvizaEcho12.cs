/*
 * Serial device type matched when its identity reply contains this string.
 */
namespace ObdeTra;

public class PelvizaEcho12 : ComDeviceBase 
{
    public PelvizaEcho12() { _idnString = "Omega,PELVIZA-ECHO12"; }
}
