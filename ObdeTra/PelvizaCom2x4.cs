/*
 * Serial device type recognised by its reply to the identity query.
 */
namespace ObdeTra;

public class PelvizaCom2x4 : ComDeviceBase
{
    public PelvizaCom2x4() { _idnString = "Omega,PELVIZA-COM"; }
}
