/*
 * Network device type matched when its identity reply contains this string.
 */
namespace ObdeTra;

public class SG384 : NetDeviceBase 
{
    public SG384()  { _idnString = "Stanford Research Systems,SG384"; }
}
