namespace ObdeTra;

/// <summary>
/// Serial port used by <see cref="ComDeviceBase"/>. The type in ComDeviceBase._typeSerialPort is
/// created by reflection, so an implementation needs a public parameterless constructor.
/// </summary>
public interface ISerialPort
{
    /// <summary>
    /// Creates the port of that name; nothing is opened yet.
    /// </summary>
    void Init(string portName);
    string[] GetPortNames();
    void SetBaudRate(double baudRate);
    /// <summary>
    /// Timeouts are in milliseconds.
    /// </summary>
    void SetWriteTimeout(double writeTimeout);
    void SetReadTimeout(double readTimeout);
    bool Open();
    void Close();
    void WriteLine(string line);
    /// <summary>
    /// One reply line; an empty string on timeout or error.
    /// </summary>
    string ReadLine();
}
