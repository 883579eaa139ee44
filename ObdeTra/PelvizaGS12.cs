/*
 * Serial device type identified by the identity string set below.
 */
namespace ObdeTra;

public class PelvizaGS12 : ComDeviceBase 
{
    public PelvizaGS12() { _idnString = "Advantex,SG12-4T30M-KIT"; }
}
