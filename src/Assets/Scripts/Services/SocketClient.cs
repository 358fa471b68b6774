/*
 * Fetches the time from an NTP server over UDP through a chain of async callbacks. StartClient
 * resolves NtpHost, waiting up to one second, then Connect starts a UDP connect. ConnectCallback
 * sends a 48-byte request, SendCallback starts a receive, and ReceiveCallback hands the raw reply
 * to GameSession.Instance.OnNTPTimeRecieved and closes the socket. The callbacks run on pool
 * threads, so StartClient returns before any reply arrives.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Per-receive state handed through BeginReceive: the socket plus a 256-byte buffer, which is
/// larger than a 48-byte NTP reply.
/// </summary>
public class StateObject
{
  public Socket workSocket = null;
  public const int BufferSize = 256;
  public byte[] buffer = new byte[BufferSize];
  public StringBuilder sb = new StringBuilder();
}

public class SocketClient
{

  private static byte[] response;
  public static string NtpHost = "pool.ntp.org";
  public static int NtpPort = 123;

  private static ManualResetEvent connectDone = new ManualResetEvent(false);
  private static ManualResetEvent sendDone = new ManualResetEvent(false);
  private static ManualResetEvent receiveDone = new ManualResetEvent(false);

  public enum ResolveType
  {
    Pending,
    Completed,
    InvalidHost,
    Timeout,
  }

  public class ResolveState
  {
    public ResolveType Result = ResolveType.Pending;

    public string HostName;

    public ResolveState(string hostName)
    {
      this.HostName = hostName;
    }
  }

  /// <summary>
  /// Returns true only when resolution finishes in time with at least one address. On success it
  /// also starts the connection to that address.
  /// </summary>
  private static bool ResolveDns(string hostNameOrAddress, int millisecond_time_out)
  {
    ResolveState state = new ResolveState(hostNameOrAddress);

    IAsyncResult ar = Dns.BeginGetHostEntry(state.HostName, null, null);

    // This blocks the caller for up to millisecond_time_out. A timeout reports Timeout without
    // calling EndGetHostEntry.
    bool waitSignaled = ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(millisecond_time_out), true);
    if (!waitSignaled)
    {
      state.Result = ResolveType.Timeout;
    }
    else
    {
      try
      {
        IPHostEntry ipHostInfo = Dns.EndGetHostEntry(ar);

        if (ipHostInfo == null || ipHostInfo.AddressList == null || ipHostInfo.AddressList.Length <= 0)
        {
          state.Result = ResolveType.InvalidHost;
        }
        else
        {
          state.Result = ResolveType.Completed;
          IPAddress ipAddress = ipHostInfo.AddressList[0];
          // NtpPort is read here, so changing the static field before StartClient changes the
          // target port.
          IPEndPoint remoteEP = new IPEndPoint(ipAddress, NtpPort);
          Connect(remoteEP);
        }
      }
      catch
      {
        state.Result = ResolveType.InvalidHost;
      }
    }

    return state.Result == ResolveType.Completed;
  }

  private static void Connect(IPEndPoint remoteEP)
  {
    // Create a UDP socket.
    Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    client.ReceiveTimeout = 2000;
    client.SendTimeout = 2000;
    client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
  }



  public static void StartClient()
  {
    try
    {
      ResolveDns(NtpHost, 1000);
    }
    catch (Exception e)
    {
      UnityEngine.Debug.LogError(e.ToString());
    }
  }

  private static void ConnectCallback(IAsyncResult ar)
  {
    try
    {
      Socket client = (Socket)ar.AsyncState;
      client.EndConnect(ar);
      
      byte[] byteData = new byte[48];
      // In the NTP header this first byte sets leap indicator 0, version 3 and mode 3 (client).
      // The remaining 47 bytes stay zero.
      byteData[0] = 0x1B;
      Send(client, byteData);
      connectDone.Set();
    }
    catch (Exception e)
    {
      ((Socket)ar.AsyncState).Close();
      // Errors in callbacks are written with Console.WriteLine rather than the Unity log, and the
      // caller is not told.
      Console.WriteLine(e.ToString());
    }
  }

  private static void Receive(Socket client)
  {
    try
    {
      StateObject state = new StateObject();
      state.workSocket = client;
      client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
          new AsyncCallback(ReceiveCallback), state);
    }
    catch (Exception e)
    {
      Console.WriteLine(e.ToString());
    }
  }

  private static void ReceiveCallback(IAsyncResult ar)
  {
    try
    {
      StateObject state = (StateObject)ar.AsyncState;
      Socket client = state.workSocket;

      // Read data from the remote device.
      int bytesRead = client.EndReceive(ar);

      if (bytesRead > 0)
      {
        // response refers to the receive buffer itself, and the whole 256-byte array is passed on
        // whatever bytesRead is.
        response = state.buffer;
        // This call runs on the socket callback thread, not Unity's main thread.
        GameSession.Instance.OnNTPTimeRecieved(response);
        receiveDone.Set();
      }
      else
      {
        // Signal that all bytes have been received.
        receiveDone.Set();
      }
      client.Shutdown(SocketShutdown.Both);
      client.Close();
    }
    catch (Exception e)
    {
      Console.WriteLine(e.ToString());
    }
  }

  private static void Send(Socket client, byte[] byteData)
  {
    client.BeginSend(byteData, 0, byteData.Length, 0,
        new AsyncCallback(SendCallback), client);
  }

  private static void SendCallback(IAsyncResult ar)
  {
    try
    {
      Socket client = (Socket)ar.AsyncState;

      client.EndSend(ar);
      // The receive is posted only after the send completes, so the request goes out before the
      // reply is awaited.
      Receive(client);
      sendDone.Set();
    }
    catch (Exception e)
    {
      ((Socket)ar.AsyncState).Close();
      Console.WriteLine(e.ToString());
    }
  }

}
