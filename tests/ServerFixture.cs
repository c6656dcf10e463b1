using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FlashServer;
using Xunit;

// Tests that start servers or windows run one at a time, in this collection.
[CollectionDefinition("servers")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}

/// <summary>The event, chat and admin servers, on the test App.config's ports.</summary>
public class ServerFixture : IDisposable
{
    public const int EventPort = 18345, ChatPort = 18346, AdminPort = 18347;
    public SocketServer Server = new SocketServer();

    public ServerFixture()
    {
        Assert.Equal(0, Server.StartListening());
    }

    public void Dispose()
    {
        Server.StopListening();
    }
}

/// <summary>A raw TCP client that keeps all it receives.</summary>
public class RawClient : IDisposable
{
    private TcpClient tcp;
    private StringBuilder received = new StringBuilder();

    public RawClient(int port)
    {
        tcp = new TcpClient("127.0.0.1", port);
        new Thread(Read) { IsBackground = true }.Start();
    }

    private void Read()
    {
        byte[] buffer = new byte[4096];
        try
        {
            int n;
            while ((n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                lock (received)
                    received.Append(Encoding.ASCII.GetString(buffer, 0, n));
        }
        catch (Exception)
        {
        }
    }

    public string Text
    {
        get { lock (received) return received.ToString(); }
    }

    /// <summary>Sends, then waits a little, so that the server has acted on it before the next
    /// step.</summary>
    public void Send(string msg)
    {
        byte[] data = Encoding.ASCII.GetBytes(msg);
        tcp.GetStream().Write(data, 0, data.Length);
        Thread.Sleep(150);
    }

    public bool WaitFor(string text, int ms = 5000)
    {
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
            if (Text.Contains(text))
                return true;
        return false;
    }

    /// <summary>An admin list request (100, 101, 102) and its whole reply.</summary>
    public string Ask(string request)
    {
        lock (received)
            received.Length = 0;
        Send(request);
        WaitFor("</admin>");
        return Text;
    }

    public void Dispose()
    {
        tcp.Close();
    }
}
