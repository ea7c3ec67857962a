/*
 * A MonoBehaviour of debug experiments whose results mostly go to Debug.Log. OnGUI draws a column
 * of four buttons. Two of them start LoadAssetBundle against the streaming-assets folder or a
 * remote host, and two log whether a map bundle version is in Unity's cache. Update emits four
 * line particles on Space through PrepareLineParticle and EmmitLineEffect. Other members cover a
 * raw TCP connect that is polled once per frame with a timeout, a player/sync message sent through
 * _socketWorker, progress-bar interpolation, and reading stored auth data.
 */
using UnityEngine;
using System.Collections;
using System.Net.Sockets;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class TestScript : MonoBehaviour 
{
    const string FILE = "/filesauth.data";
    const string FILE_IOS = "/auth.data";

    /// <summary>
    /// Score that RefreshProgressBar compares against its task thresholds.
    /// </summary>
    private float _points;
    public EllaVexController championEllaVex;
    public ParticleSystem LineEffect;
    public ParticleSystem DotEffect;

    [SerializeField]
    private SocketConnector _socketConntector; 

    [SerializeField]
    private SocketWorker _socketWorker;

    public tk2dSprite TST;

	/// <summary>
	/// Created lazily by Init, while _connectionResult holds the pending BeginConnect handle that
	/// WaitConnect polls.
	/// </summary>
	Socket _socket;
	IAsyncResult _connectionResult;

    /// <summary>
    /// Origin of the particles emitted on Space; this class only reads it, so it stays at
    /// Vector3.zero.
    /// </summary>
    Vector3 pos = Vector3.zero;

    public TestScript()
    {}

    void Start() 
	{          
	}

    void OnGUI()
    {
        // Buttons stack at the left edge, each a sixth of the screen wide and an eighth high, and
        // the y offset is the row index times Screen.height / 8. That is integer division, so a
        // height of 1000 gives rows of 125 pixels.
        if (GUI.Button(new Rect(0, 0, Screen.width / 6, Screen.height / 8), "Load from local stroage"))
        {
            StartCoroutine(LoadAssetBundle(Application.streamingAssetsPath));
        }

        if (GUI.Button(new Rect(0, Screen.height / 8, Screen.width / 6, Screen.height / 8), "Load from remote"))
        {
            StartCoroutine(LoadAssetBundle("http://bundles-remote.example"));
        }

        if (GUI.Button(new Rect(0, Screen.height / 8 * 2, Screen.width / 6, Screen.height / 8), "is local caches"))
        {
            // Asks Unity's cache whether version 2 of the map_levels bundle at this path is
            // stored.
            Debug.Log("is local cahches: " + Caching.IsVersionCached(Application.streamingAssetsPath + "/map_levels/map_levels_1.unity3d", 2));
        }

        if (GUI.Button(new Rect(0, Screen.height / 8 * 3, Screen.width / 6, Screen.height / 8), "is remote cahces"))
        {
            Debug.Log("is remote cahches: " + Caching.IsVersionCached("http://bundles-cache.example/map_levels/map_levels_1.unity3d", 2));
        }
    }

    IEnumerator LoadAssetBundle(string host)
    {
        // Both load buttons request the same MapBackground30 bundle and differ only in the host
        // prefix.
        string path = host + "/bgs/MapBackground30.unity3d";

        Debug.Log(path);

        // With version 5, a cached copy of that version is reused and otherwise the bundle is
        // downloaded and cached. The using block disposes the WWW when the coroutine finishes or
        // breaks.
        using (WWW www = WWW.LoadFromCacheOrDownload(path, 5))
        {
            yield return www;

            // Any download error ends the coroutine without logging.
            if (!string.IsNullOrEmpty(www.error))
            {
                yield break;
            }

            var bundle = www.assetBundle;

            if (bundle != null)
            {
                UnityEngine.Object mapBackground = bundle.LoadAsset("MapBackground30");

                if (mapBackground != null)
                {
                    // The loaded asset is cast to GameObject, and its tk2dSpriteCollectionData
                    // supplies both the material changed below and the sprite for TST.
                    tk2dSpriteCollectionData data = ((GameObject)mapBackground).GetComponent<tk2dSpriteCollectionData>();

                    data.materials[0].shader = Shader.Find("tk2d/BlendVertexColor");
                    Instantiate(mapBackground);

                    // TST displays sprite 0 of the loaded collection.
                    TST.SetSprite(data, 0);

                }

                // Unload(false) releases the bundle but keeps the assets already loaded from it,
                // so the instantiated background and TST's sprite stay usable.
                bundle.Unload(false);
            }
        }	
            
    }

    IEnumerator OnAuthFinished()
    {
        // After a one-second wait it builds a player/sync message holding one season with one
        // level (score 10, one star), logs its JSON and sends it, then logs the reply.
        yield return new WaitForSeconds(1f);
        AuthenticationMessage message = new AuthenticationMessage();

        message.method = "player/sync";
        message.@params.type = "fb_mobile";
        message.@params.ppid = "100000000000000";
        message.@params.seasons = new ServerDataModel.LevelsComplete[1];
        message.@params.seasons[0] = new ServerDataModel.LevelsComplete();
        message.@params.seasons[0].levels = new ServerDataModel.Level[1];
        message.@params.seasons[0].levels[0] = new ServerDataModel.Level();
        message.@params.seasons[0].levels[0].score = 10;
        message.@params.seasons[0].levels[0].stars = 1;
        Debug.Log(message.ToJsonString());

        _socketWorker.Sync(message, r =>
        {
            Debug.Log(r);
        });
    }

    void Send(string message, Action<int, string> callback)
    {
        Init();
    }

    void Init()
    {
        // The IPv4 TCP socket is created once, and later calls reuse it.
        if(_socket == null)
        {
            _socket = 
                new Socket(
                    AddressFamily.InterNetwork, 
                    SocketType.Stream, 
                    ProtocolType.Tcp);
        }
    }

    void Connect(Action<bool> callback)
    {
        // _socket is dereferenced here, so Init must run first. The connect starts asynchronously
        // to a local port and WaitConnect checks it each frame instead of blocking.
        if(! _socket.Connected)
        {
            _connectionResult = 
                _socket.
                BeginConnect(
                    "127.0.0.1", 
                    10000,
                    null,
                    null);

            StartCoroutine(WaitConnect(callback));
        }
    }

    IEnumerator WaitConnect(Action<bool> callback)
    {
        var timer = 0f;
        while(true)
        {
            // Yielding null resumes on the next frame, so the checks below run once per frame.
            yield return null;

            if(_connectionResult.IsCompleted)
            {
                // EndConnect completes the attempt and throws a SocketException if the connection
                // failed.
                _socket.EndConnect(_connectionResult);
                callback(_socket.Connected);
                break;
            }

            // Frame times accumulate until about 3 seconds pass, then the callback gets the
            // current Connected state and polling stops.
            if(timer < 3f)
                timer += Time.deltaTime;
            else
            {
                callback(_socket.Connected);
                break;
            }
        }
    }

    /// <summary>
    /// Maps _points onto a bar value by piecewise-linear interpolation, where the thresholds 100,
    /// 200 and 300 correspond to the bar values 0.65, 0.75 and 1.
    /// </summary>
    void RefreshProgressBar()
    {
        float progress = 0f;
        float[] barValues = new float[] { 0.65f, 0.75f, 1f };
        float[] taskPoints = new float[] { 100f, 200f, 300f };

        if (_points < taskPoints[taskPoints.Length - 1])
        {
            for (int i = 0; i < barValues.Length; i++)
            {
                // The first threshold at or above _points selects the segment to interpolate
                // within.
                if (_points <= taskPoints[i] && taskPoints[i] > 0f)
                {
                    if (i > 0)
                    {
                        float prevPoints = taskPoints[i - 1];
                        float prevValue = barValues[i - 1];
                        // For 150 points, i is 1, so (150-100)/(200-100) gives 0.5, times 0.1
                        // gives 0.05, plus 0.65 gives 0.7.
                        progress = (_points - prevPoints) / (taskPoints[i] - prevPoints);
                        progress *= barValues[i] - prevValue;
                        progress += prevValue;
                    }
                    else
                    {
                        // Below the first threshold the bar grows from zero, so 50 points gives
                        // 50/100*0.65 = 0.325.
                        progress = _points / taskPoints[i] * barValues[i];
                    }
                    break;
                }
            }
        }
        else
        {
            // 300 points or more, including exactly 300, fills the bar.
            progress = 1f;
        }

        // The thresholds and computed value are only logged; no UI is updated.
        var progressLog = new StringBuilder();
        for (int i = 0; i < taskPoints.Length; i++)
        {
            progressLog.AppendFormat("point task {0} : {1} - ", i, taskPoints[i]);
        }
        progressLog.AppendFormat("points: {0}, value: {1} \n", _points, progress);
        Debug.Log(progressLog.ToString());
    }

    void TestParsing(string input)
    {
        Debug.Log(input);

        var test = new OldDataModel.RootObject();
        // Parses the input JSON into the old data model, then logs selected player fields.
        test.ReadFromJson(new JsonObject.JSON(input));

        var test_log = new StringBuilder();
        test_log.AppendFormat("coins: {0}\n", test.player.coins);
        test_log.AppendFormat("lives: {0}\n", test.player.lives);
        // topic and level only label the log line, and the score printed comes from the first
        // level of the first entry in levels_complete, which throws if either list is empty or
        // null.
        var topic = 14;
        var level = 16;
        test_log.AppendFormat("progess ({0}, {1}): {2})\n", topic, level, test.player.levels_complete[0].levels[0].score);
        test_log.AppendFormat("ppid: {0}\n", test.player.ppid);
        test_log.AppendFormat("quest: {0}\n", test.player.quest_complete);
        test_log.AppendFormat("lang: {0}\n", test.player.language);
        test_log.AppendFormat("tornado: {0}\n", test.player.boosters.tornado);
        test_log.AppendFormat("live time: {0}\n", test.player.lives_last_use);

        // lives_last_use is read as a Unix timestamp and converted only when positive.
        if(test.player.lives_last_use > 0)
            test_log.AppendFormat("time test: {0}\n", OldDataModel.RootObject.ConvertFromUnixTimestamp(test.player.lives_last_use).ToString());

        Debug.Log(test_log.ToString());
    }

    string TestOldData()
    {
        // Returns the decoded text of the old auth file, which stores Base64 text, or an empty
        // string when no path is found.
        var path = OldDataPath.GetAuthDataPath();
        Debug.Log(path);

        if(! string.IsNullOrEmpty(path))
        {
            using(var sourceStream = File.OpenRead(path)) {
                byte[] byteBuffer = new byte[sourceStream.Length];
                // The buffer is sized to the whole file and filled with a single Read call.
                sourceStream.Read(byteBuffer, 0, byteBuffer.Length);

                string encodeText = Encoding.UTF8.GetString(byteBuffer);
                // FromBase64String throws a FormatException when the file text is not valid
                // Base64.
                var filePlane = Convert.FromBase64String(encodeText);
                return Encoding.UTF8.GetString(filePlane);
            }
        }

        Debug.Log("path is empty");
        return string.Empty;
    }

    void TestPath(string path)
    {
        // Builds a single log entry that holds the path and, when the file exists, its full text
        // read as UTF-8.
        var debugLog = string.Format("------->testing path: {0}\n", path);

        if(File.Exists(path))
        {
            debugLog += string.Format("file exisit\n");
            using(var sourceStream = File.OpenRead(path)) {
                byte[] byteBuffer = new byte[sourceStream.Length];
                sourceStream.Read(byteBuffer, 0, byteBuffer.Length);
                string strFileContents = Encoding.UTF8.GetString(byteBuffer);
                debugLog += string.Format("file: {0}\n", strFileContents);
            }
        }
        else
        {
            debugLog += string.Format("file not exist");
        }

        Debug.Log(debugLog);

    }

    void Update()
    {
        // Each particle's rotation in degrees matches its direction: 0 right, 180 left, 90 down
        // and 270 up.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            EmmitLineEffect(PrepareLineParticle(0, pos, Vector3.right));
            EmmitLineEffect(PrepareLineParticle(180, pos, Vector3.left));
            EmmitLineEffect(PrepareLineParticle(90, pos, Vector3.down));
            EmmitLineEffect(PrepareLineParticle(270, pos, Vector3.up));
        }
    }

    ParticleSystem.Particle PrepareLineParticle(int rotation, Vector3 pos, Vector3 vel)
    {
        // Size, color, lifetime and speed are copied from LineEffect's start settings so that
        // hand-emitted particles match its own. Setting remainingLifetime to startLifetime makes
        // each particle start fresh, and the unit direction times startSpeed gives the velocity.
        return new ParticleSystem.Particle()
        {
            position = pos,
            rotation = rotation,
            size = LineEffect.startSize,
            color = LineEffect.startColor,
            startLifetime = LineEffect.startLifetime,
            remainingLifetime = LineEffect.startLifetime,
            velocity = vel * LineEffect.startSpeed
        };
    }

    void EmmitLineEffect(ParticleSystem.Particle particle)
    {
        // The loop body runs once, so each call emits one particle.
        for(int i = 0; i < 1; i ++)
        {
            LineEffect.Emit(particle);
        }
    }
}
