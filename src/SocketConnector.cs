using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// The TCP connection to the game server under SocketWorker: messages go out and come back as
/// one line of JSON each. The calls don't block; SocketWorker polls their tasks once a frame.
/// </summary>
public class SocketConnector
{
    private TcpClient _client;
    private StreamReader _reader;
    private StreamWriter _writer;

    public bool Connected
    {
        get { return _client != null && _client.Connected && _reader != null; }
    }

    public Task Connect(string host, int port)
    {
        Close();
        _client = new TcpClient();
        TcpClient client = _client;
        return client.ConnectAsync(host, port).ContinueWith(delegate (Task connect)
        {
            if (connect.IsFaulted || client != _client)
                throw new IOException("connection to " + host + ":" + port + " failed", connect.Exception);

            NetworkStream stream = client.GetStream();
            _reader = new StreamReader(stream, new UTF8Encoding(false));
            _writer = new StreamWriter(stream, new UTF8Encoding(false));
            _writer.NewLine = "\n";
        });
    }

    /// <summary>
    /// Sends one message and starts reading its answer; the task's result is null when the server
    /// closed the connection.
    /// </summary>
    public Task<string> Request(string message)
    {
        _writer.WriteLine(message.Replace("\n", " "));
        _writer.Flush();
        return _reader.ReadLineAsync();
    }

    public void Close()
    {
        if (_client != null)
        {
            _client.Close();
        }
        _client = null;
        _reader = null;
        _writer = null;
    }
}
