/*
 * Wraps System.IO.Ports.SerialPort behind ISerialPort. Init builds the port with 8 data bits, no
 * parity, one stop bit, no handshake and 1000 ms timeouts, and the setters adjust it afterwards.
 * Open and ReadLine turn a thrown exception into false or "", and every member does nothing or
 * fails softly before Init.
 */
using System.IO.Ports;

namespace ObdeTra;

public class DesktopSerialPort : ISerialPort
{
    public string PortName { get; private set; } = "";
    private SerialPort? _serialPort;
    private int baudRate = 115_200;

    public void Init(string portName)
    {
        if (portName == string.Empty)
            return;
        PortName = portName;
        _serialPort = new SerialPort(PortName)
        {
            BaudRate = baudRate,
            Parity = Parity.None,
            DataBits = 8,
            StopBits = StopBits.One,
            Handshake = Handshake.None,
            NewLine = "\r\n",
            ReadTimeout = 1000,
            WriteTimeout = 1000,
        };
    }

    public string[] GetPortNames()
    {
        return SerialPort.GetPortNames();
    }

    /// <summary>
    /// The double is truncated to int, so 9600.9 becomes 9600.
    /// </summary>
    public void SetBaudRate(double  baudRate)
    {
        if (_serialPort == null)
            return;
        _serialPort.BaudRate = (int)baudRate;
    }
    public void SetReadTimeout(double readTimeout)
    {
        if (_serialPort == null)
            return;
        _serialPort.ReadTimeout = (int)readTimeout;
    }
    public void SetWriteTimeout(double writeTimeout)
    {
        if (_serialPort == null)
            return;
        _serialPort.WriteTimeout = (int)writeTimeout;
    }

    public bool Open()
    {
        if (_serialPort == null)
            return false;
        try
        {
            _serialPort.Open();
        }
        catch
        {
            return false;
        }
        return true;
    }
    public void Close()
    {
        try
        {
            // The port is closed only when running on Windows; on other systems the call leaves it
            // as it is.
            if (OperatingSystem.IsWindows())
                _serialPort?.Close();
        }
        catch
        {
        }
    }
    public void WriteLine(string line)
    {
        _serialPort?.WriteLine(line);
    }
    public string ReadLine()
    {
        try
        {
            // Reads up to the first "\n", so a reply "ID\r\n" comes back as "ID\r". A timeout or
            // error gives "", which ReadResponse treats as lost contact.
            return _serialPort?.ReadTo("\n") ?? "";
        }
        catch
        {
            return "";
        }
    }
}
