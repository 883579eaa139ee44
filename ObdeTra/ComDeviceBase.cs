namespace ObdeTra;

/// <summary>
 /// Базовый класс для устройств управления по Com-порту.
 /// </summary>
public abstract class ComDeviceBase : PeripheralDeviceBase
{
    #region Поля и свойства класса

    /// <summary>
    /// Port type created by reflection. A replacement must implement ISerialPort and have a public
    /// parameterless constructor.
    /// </summary>
    public static Type _typeSerialPort = typeof(DesktopSerialPort);
    public ISerialPort? _serialPort;
    public string PortName { get; private set; } = "";
    private int baudRate = 115_200;

    #endregion

    #region Статические методы
    /// <summary>
    /// Метод для получения имен всех доступных портов.
    /// </summary>
    public static string[] GetPortNames()
    {
        // A temporary port instance is created only to list the names.
        return ((ISerialPort)Activator.CreateInstance(_typeSerialPort)!).GetPortNames();
    }
    #endregion

    #region Конструктор и методы инициализации
    /// <summary>
    /// Метод для инициализации порта, к которому будет производиться подключение
    /// и настройки произодительности.
    /// </summary>
    /// <param name="portName"> Имя порта, к которому будет производиться подключение.</param>
    public void Init(string portName)
    {
        // An empty name keeps the previous port and name.
        if (portName == string.Empty)
            return;
        PortName = portName;
        // Each Init replaces the port object with a new one.
        _serialPort = (ISerialPort)Activator.CreateInstance(_typeSerialPort)!;
        _serialPort.Init(PortName);
        // These override the port defaults; timeouts are in milliseconds.
        _serialPort.SetBaudRate(baudRate);
        _serialPort.SetWriteTimeout(1000);
        _serialPort.SetReadTimeout(1000);
    }
    #endregion

    #region Переопределения методов
    /// <summary>
    /// Метод для отрытия порта к которому производится подключение.
    /// </summary>
    protected override bool OpenPort()
    {
        if (_serialPort == null)
            return false;
        try
        {
            if (!_serialPort.Open())
                return false;
        }
        catch
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Метод для закрытия порта. 
    /// </summary>
    protected override void ClosePort()
    {
        try
        {
            _serialPort?.Close();
        }
        catch
        {
        }
    }
    /// <summary>
    /// Метод для отправки команды.
    /// </summary>
    /// <param name="command">Отправляемая команда.</param>
    protected override void Send(string command)
    {
        _serialPort?.WriteLine(command);
    }
    /// <summary>
    /// Метод для чтения ответа после отправки запроса. 
    /// </summary>
    /// <returns>Ответ.</returns>
    protected override string? Read()
    {
        // Null only when Init has not created a port.
        return _serialPort?.ReadLine();
    }
    #endregion
}
