// Stand-in for an NTP time server (pool.ntp.org, which SocketClient asks): answers NTP requests on UDP from
// its own clock -- this machine's UTC clock plus an offset, zero unless a test sets it ahead or behind.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class NtpServer
{
    static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    Socket socket;
    volatile bool stopped;
    long offsetTicks;

    // listening on address:port (0: a free port the system picks), or null when the port can't be bound
    public static NtpServer Start(IPAddress address, int port)
    {
        var server = new NtpServer();
        server.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        try
        {
            server.socket.Bind(new IPEndPoint(address, port));
        }
        catch (SocketException e)
        {
            server.socket.Close();
            Console.Error.WriteLine("NTP server: can't listen on " + address + ":" + port + ": " + e.Message);
            return null;
        }
        var thread = new Thread(server.Serve);
        thread.IsBackground = true;
        thread.Name = "NTP server";
        thread.Start();
        return server;
    }

    public int Port
    {
        get { return ((IPEndPoint)socket.LocalEndPoint).Port; }
    }

    // its clock, ahead (positive) or behind (negative) this machine's clock
    public TimeSpan Offset
    {
        get { return new TimeSpan(Interlocked.Read(ref offsetTicks)); }
        set { Interlocked.Exchange(ref offsetTicks, value.Ticks); }
    }

    public DateTime Now
    {
        get { return DateTime.UtcNow + Offset; }
    }

    public void Stop()
    {
        stopped = true;
        socket.Close();
    }

    void Serve()
    {
        var request = new byte[512];
        while (true)
        {
            EndPoint client = new IPEndPoint(IPAddress.Any, 0);
            int length;
            try
            {
                length = socket.ReceiveFrom(request, ref client);
            }
            catch (Exception)
            {
                if (stopped) return;
                continue;
            }
            if (length < 48)
            {
                continue;
            }
            var reply = Reply(request, Now);
            try
            {
                socket.SendTo(reply, client);
            }
            catch (Exception)
            {
                if (stopped) return;
            }
        }
    }

    // a server reply (mode 4, stratum 1): the client's transmit time as originate time, now as receive and
    // transmit time
    static byte[] Reply(byte[] request, DateTime now)
    {
        var reply = new byte[48];
        int version = (request[0] >> 3) & 7;
        reply[0] = (byte)((version << 3) | 4);
        reply[1] = 1;
        reply[12] = (byte)'L';
        reply[13] = (byte)'O';
        reply[14] = (byte)'C';
        reply[15] = (byte)'L';
        Array.Copy(request, 40, reply, 24, 8);
        WriteTime(reply, 16, now);
        WriteTime(reply, 32, now);
        WriteTime(reply, 40, now);
        return reply;
    }

    static void WriteTime(byte[] data, int at, DateTime time)
    {
        long ticks = (time - Epoch).Ticks;
        ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
        ulong fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
        for (int i = 0; i < 4; i++)
        {
            data[at + i] = (byte)(seconds >> (24 - 8 * i));
            data[at + 4 + i] = (byte)(fraction >> (24 - 8 * i));
        }
    }
}
