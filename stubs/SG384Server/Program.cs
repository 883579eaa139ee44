// Stand-in for the Stanford Research Systems SG384 signal generator on the network: it lets the
// program's SG384 code run without the instrument. It listens on 127.0.0.1 (port as argument,
// default 5025), answers "*idn?" with an SG384 identity, keeps the value of each "CMD value"
// line and answers "CMD?" with it (an empty line for a command never set).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SG384Server;

public static class Program
{
    public static async Task Main(string[] args)
    {
        int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5025;
        using var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };
        var server = new Server();
        Console.WriteLine($"SG384 stand-in on 127.0.0.1:{port}");
        await server.Run(port, stop.Token);
    }
}

public class Server
{
    private const string Identity = "Stanford Research Systems,SG384,s/n000001,ver1.00";

    /// <summary>Kept values by command name in upper case.</summary>
    public ConcurrentDictionary<string, string> Values { get; } = new();

    /// <summary>
    /// Serves until the token is cancelled, then closes every connection.
    /// </summary>
    public async Task Run(int port, CancellationToken token)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        var clients = new List<Task>();
        try
        {
            while (!token.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(token);
                clients.Add(Serve(client, token));
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            listener.Stop();
        }
        await Task.WhenAll(clients);
    }

    private async Task Serve(TcpClient client, CancellationToken token)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            try
            {
                while (await reader.ReadLineAsync(token) is string line)
                {
                    string? reply = Handle(line.Trim());
                    if (reply != null)
                        await stream.WriteAsync(Encoding.ASCII.GetBytes(reply + "\r\n"), token);
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException or IOException)
            {
            }
        }
    }

    /// <summary>
    /// The reply to a query, or null for a setting.
    /// </summary>
    private string? Handle(string line)
    {
        if (line.Length == 0)
            return null;
        if (line.Equals("*idn?", StringComparison.OrdinalIgnoreCase))
            return Identity;
        if (line.EndsWith('?'))
            return Values.TryGetValue(line[..^1].Trim().ToUpperInvariant(), out var value) ? value : "";
        int space = line.IndexOf(' ');
        if (space > 0)
            Values[line[..space].ToUpperInvariant()] = line[(space + 1)..].Trim();
        return null;
    }
}
