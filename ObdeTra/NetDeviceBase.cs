using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ObdeTra;

/// <summary>
/// Базовый класс для устройств управления по Сети.
/// </summary>
public abstract class NetDeviceBase : PeripheralDeviceBase
{
    #region Свойства и поля
    /// <summary>
    /// IP адрес устройства.
    /// </summary>
    public IPAddress? IPAddress { get; private set; }
    /// <summary>
    /// Порт устройства.
    /// </summary>
    public int Port { get; private set; }

    private Socket? _socket;
    private IPEndPoint? ipEndPoint;
    private const int TimeoutConnect_ms = 1000;
    #endregion
    #region Методы инициализации устройства
    /// <summary>
    /// The socket is IPv4 only, so connecting to an IPv6 address fails and OpenPort returns false.
    /// </summary>
    public void Init(IPAddress ip , int port)
    {
        IPAddress = ip;
        Port = port;
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
        {
            ReceiveTimeout = 200
        };
        ipEndPoint = new IPEndPoint(ip, port);
    }
    #endregion
    #region Переопределение методов
    /// <summary>
    /// Метод для отрытия подключения к устройству.
    /// </summary>
    protected override bool OpenPort()
    {
        if (_socket is null)
            return false;
        if (ipEndPoint is null)
            return false;
        try
        {
            // The connect is limited to TimeoutConnect_ms by waiting on the async handle. On
            // timeout the socket is closed, so Init must run again before another attempt.
            IAsyncResult result = _socket.BeginConnect(ipEndPoint, null, null);

            if (!result.AsyncWaitHandle.WaitOne(TimeoutConnect_ms, true))
            {
                _socket.Close();
                throw new TimeoutException("Connection timed out.");
            }

            _socket.EndConnect(result);
        }
        catch
        {
            return false;
        }
        return _socket.Connected;
    }
    /// <summary>
    /// Метод для закрытия порта. 
    /// </summary>
    protected override void ClosePort()
    {
        if (_socket is null)
            return;
        try
        {
            // The socket is freed; Init makes a new one before a later OpenPort.
            _socket.Close();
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
        // Each command ends with "\n". Encoding.Default is UTF-8 on .NET 8.
        _socket?.Send(Encoding.Default.GetBytes(command + "\n"));
    }
    /// <summary>
    /// Метод для чтения ответа после отправки запроса. 
    /// </summary>
    /// <returns>Ответ.</returns>
    protected override string? Read()
    {
        if (_socket is null)
            return "";
        var buf = new byte[1024];
        // Returns what a single Receive delivers, at most 1024 bytes.
        var count = _socket.Receive(buf);
        return Encoding.UTF8.GetString(buf, 0, count);
    }
    #endregion
}
