using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The game's client of its server, held by SocialWorker. Messages are sent one after another
/// over one connection to the host and port of the Configuration, and each callback gets the
/// server's reply, or "no connection" when the server can't be reached, or "timeout" when no
/// reply comes in time (the connection is then dropped, so a late reply can't answer a later
/// message). The server knows the player of a connection from its authentication message, so
/// CloseConnection (at logout) ends that player's session.
/// </summary>
public class SocketWorker : MonoBehaviour
{
    public const string NO_CONNECTION = "no connection";
    public const string TIMEOUT = "timeout";

    private const string HOST_KEY = "game_server_host";
    private const string PORT_KEY = "game_server_port";

    /// <summary>
    /// Seconds to wait for the connection and for each reply.
    /// </summary>
    public float Timeout = 10f;

    private string _host;
    private int _port;
    private SocketConnector _connector = new SocketConnector();
    private Queue<KeyValuePair<string, Action<string>>> _queue = new Queue<KeyValuePair<string, Action<string>>>();
    private bool _isSending;

    public void Init()
    {
        JsonObject.JSON config = new JsonObject.JSON(Resources.Load<TextAsset>("Configuration").text);
        _host = config.ToString(HOST_KEY);
        _port = config.ToInt(PORT_KEY);
        CloseConnection();
    }

    public void CloseConnection()
    {
        _connector.Close();
    }

    private void OnDestroy()
    {
        CloseConnection();
    }

    public void Sync(AuthenticationMessage message, Action<string> callback)
    {
        Send(message.ToJsonString(), callback);
    }

    public void GetFriendScore(string message, Action<string> callback)
    {
        Send(message, callback);
    }

    /// <summary>
    /// The callback runs once the server has answered, whatever the answer.
    /// </summary>
    public void MobileSpentCoins(string message, Action callback)
    {
        Send(message, delegate (string result)
        {
            callback();
        });
    }

    public void MobileGetSpentCoinsGroupMessageRequests(string message, Action<string> callback)
    {
        Send(message, callback);
    }

    public void GetRealTime(string message, Action<string> callback)
    {
        Send(message, callback);
    }

    public void GetSalesSchedule(string message, Action<string> callback)
    {
        Send(message, callback);
    }

    private void Send(string message, Action<string> callback)
    {
        _queue.Enqueue(new KeyValuePair<string, Action<string>>(message, callback));
        if (!_isSending)
        {
            _isSending = true;
            StartCoroutine(SendQueue());
        }
    }

    private IEnumerator SendQueue()
    {
        while (_queue.Count > 0)
        {
            KeyValuePair<string, Action<string>> request = _queue.Dequeue();
            string reply = null;
            IEnumerator exchange = Exchange(request.Key, delegate (string result) { reply = result; });
            while (exchange.MoveNext())
            {
                yield return exchange.Current;
            }

            Debug.Log("socket reply: " + reply);
            try
            {
                request.Value(reply);
            }
            catch (Exception e)
            {
                // A failing callback must not stop the messages queued after it.
                Debug.LogException(e);
            }
        }
        _isSending = false;
    }

    private IEnumerator Exchange(string message, Action<string> setReply)
    {
        if (!_connector.Connected)
        {
            Task connect = _connector.Connect(_host, _port);
            DateTime connectStart = DateTime.UtcNow;
            while (!IsDone(connect, connectStart))
            {
                yield return null;
            }
            if (!connect.IsCompleted || connect.IsFaulted)
            {
                _connector.Close();
                setReply(NO_CONNECTION);
                yield break;
            }
        }

        Task<string> reply;
        try
        {
            reply = _connector.Request(message);
        }
        catch (Exception e)
        {
            Debug.Log("socket send failed: " + e.Message);
            _connector.Close();
            setReply(NO_CONNECTION);
            yield break;
        }

        DateTime sendStart = DateTime.UtcNow;
        while (!IsDone(reply, sendStart))
        {
            yield return null;
        }

        if (!reply.IsCompleted)
        {
            _connector.Close();
            setReply(TIMEOUT);
        }
        else if (reply.IsFaulted || reply.Result == null)
        {
            _connector.Close();
            setReply(NO_CONNECTION);
        }
        else
        {
            setReply(reply.Result);
        }
    }

    /// <summary>
    /// True when the task has ended or its time is up. Waits a few milliseconds for it first, so
    /// that a local server's answer is taken in the same frame instead of a later one.
    /// </summary>
    private bool IsDone(Task task, DateTime start)
    {
        ((IAsyncResult)task).AsyncWaitHandle.WaitOne(5);
        return task.IsCompleted || (DateTime.UtcNow - start).TotalSeconds > Timeout;
    }
}
