namespace ObdeTra;

public class PelvizaEcho12e : ComDeviceBase 
{
    /// <summary>
    /// This reply also contains the PelvizaEcho12 identity, so that probe may claim this board.
    /// </summary>
    public PelvizaEcho12e() { _idnString = "Omega,PELVIZA-ECHO12E"; }
}
