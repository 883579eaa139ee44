namespace ObdeTra;

/// <summary>
/// Базовый класс для устройств.
/// </summary>
public abstract class PeripheralDeviceBase : IDisposable
{
    /// <summary>
    /// Флаг статуса подключения устройства.
    /// </summary>
    public bool IsConnected;
    /// <summary>
    /// Флаг статуса открытия канала связи с устройством. 
    /// </summary>
    public bool IsOpen;
    /// <summary>
    /// Переменная записи максимального значения задержки по времени между переоодическими вызовами устройства.
    /// </summary>
    public double MaxReadTime { get; private set; }
    /// <summary>
    /// Переменная записи задержки по времени между переоодическими вызовами устройства.
    /// </summary>
    public double ReadTime { get; private set; }
    /// <summary>
    /// Строка-идентификатор устройства.
    /// </summary>
    public string IdnString => _idnString;

    /// <summary>
    /// Sent on every Connect; the reply must contain _idnString.
    /// </summary>
    private readonly string _idnCommand = "*idn?";
    internal string _idnString = "";
    private int baudRate = 115_200;
    /// <summary>
    /// Метод для отрытия порта.
    /// </summary>
    protected virtual bool OpenPort() { return false; }
    /// <summary>
    /// Метод для закрытия порта. 
    /// </summary>
    protected virtual void ClosePort() { }
    /// <summary>
    /// Метод для подключения к устройству.
    /// </summary>
    public bool Connect()
    {
        try
        {
            // A device that is already connected is not queried again.
            if (IsConnected)
                return true;
            // A port that failed to open shows up as an empty identity reply, not through this
            // return value.
            OpenPort();
            SendCommand(_idnCommand);
            // Substring match: an "Omega,PELVIZA-ECHO12E" reply also contains
            // "Omega,PELVIZA-ECHO12".
            if (!ReadResponse().Contains(_idnString))
            {
                // Closes the port so that the next probe can open it.
                Disconnect();
                return false;
            }
            IsConnected = true;
            return true;
        }       
        catch (Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// Метод для отключения устройства.
    /// </summary>
    public void Disconnect()
    {
        ClosePort();
        IsConnected = false;
    }

    /// <summary>
    /// Метод для отправки команды запроса или изменения параметра.
    /// </summary>
    /// <param name="command">Команда запроса или изменения параметра.</param>
    /// <param name="value">Значение параметра.</param>
    public int SetParameters(string command, int value)
    {
        if (int.TryParse(SetParameters(command, value.ToString()!.Replace(',', '.')).Replace("\n", string.Empty).Replace('.', ','), out var newValue))
            return newValue;
        return value;
    }
    public double SetParameters(string command, double value, string units = "")
    {
        // The value is sent with '.', and the reply is read with '.' whatever the culture, e.g.
        // "0.25\n" gives 0.25. If the reply does not parse, the requested value is returned.
        if (double.TryParse(SetParameters(command, value.ToString()!.Replace(',', '.') + units).Replace("\n", string.Empty), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var newValue))
            return newValue;
        return value;
    }
    public bool SetParameters(string command, bool value, string valueTrue = "1", string valueFalse = "0")
    {
        // True when the reply contains valueTrue, e.g. "1\n" gives true.
        return SetParameters(command, value ? valueTrue : valueFalse).Replace("\n", string.Empty).Contains(valueTrue);
    }
    /// <summary>
    /// Sets the value, then queries it. The device's readback is returned for the typed overloads
    /// to parse.
    /// </summary>
    public string SetParameters(string command, string value)
    {
        SendCommand(command + " " + value);
        SendCommand(command + "?");
        return ReadResponse();
    }
    /// <summary>
    /// Метод для отправки команды.
    /// </summary>
    /// <param name="command">Отправляемая команда.</param>
    protected virtual void Send(string command) { }
    /// <summary>
    /// Метод для отправки команды.
    /// </summary>
    /// <param name="command">Отправляемая команда.</param>
    public void SendCommand(string command)
    {
        // Send errors are swallowed; a dead link shows up at the next ReadResponse.
        try
        {
            Send(command);
        }
        catch 
        {
        }
    }
    /// <summary>
    /// Метод для чтения ответа после отправки запроса. 
    /// </summary>
    /// <returns>Ответ.</returns>
    protected virtual string? Read() { return ""; }
    /// <summary>
    /// Метод для чтения ответа после отправки запроса. 
    /// </summary>
    /// <returns>Ответ.</returns>
    public string ReadResponse()
    {
        try
        {
            var startTime = DateTime.Now;
            var s = Read();
            // An empty reply marks the device disconnected; the monitor then retries it once
            // before removing it.
            if (s == string.Empty || s == "")
                IsConnected = false;
            // Measures only the Read call, in ms. MaxReadTime keeps the largest value seen.
            ReadTime = (DateTime.Now - startTime).TotalMilliseconds;
            if (ReadTime > MaxReadTime)
                MaxReadTime = ReadTime;
            return s!;
        }
        catch
        {
            ReadTime = 0;
            IsConnected = false;
            return "";
        }
    }

    /// <summary>
    /// Only disconnects, so the instance can be initialised and connected again.
    /// </summary>
    public void Dispose()
    {
        Disconnect();
    }
}
