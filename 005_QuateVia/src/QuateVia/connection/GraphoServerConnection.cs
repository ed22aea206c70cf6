/*
 * Shared request machinery for the client's server connections. Each connection owns one worker
 * thread that drains a priority queue of actions, and those actions call Send, which posts a
 * request packet over HTTP and blocks its thread until the reply arrives, renewing the auth token
 * through AuthServer when it is missing or rejected. Each Send result updates a small
 * connection-quality counter that decides when the connection counts as offline or poor. Results
 * go back to Unity's main thread through Loom.QueueOnMainThread. SendLogs uploads log files in
 * size-limited batches and moves them to a synched directory, queueing itself again for the rest;
 * ILogServer downloads logs in cursor-driven batches and unpacks them into a download directory.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Threading;
using QuateVia;
using QuateVia.files;
using QuateVia.http;
using System.IO;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using UnityEngine.Networking;
using Priority_Queue;

namespace QuateVia.connection {
public abstract class GraphoServerConnection {
    /// <summary>
    /// Queue priorities passed to QueueNetworkCall. SimplePriorityQueue dequeues the lowest value
    /// first, so HIGH_PRIORITY (5) work runs before NORMAL_PRIORITY (10) work, and player-state
    /// sends (20) wait behind both.
    /// </summary>
    public const int HIGH_PRIORITY = 5;
    public const int NORMAL_PRIORITY = 10;
    public const int SEND_PLAYER_STATE_PRIORITY = 20;

    /// <summary>
    /// Running score moved by ConnectionFail and ConnectionSuccess. It stays between -2 and 5 and
    /// is reset to 0 whenever PoorConnection flips.
    /// </summary>
    private sbyte connectionQuality = 0;
    protected ServerConnectionStatus connectionStatus = ServerConnectionStatus.UNKNOWN;
    public abstract void ShutDown();

    /// <summary>
    /// Set when repeated failures take the connection offline. It is cleared only after five
    /// counted successes in a row.
    /// </summary>
    public bool PoorConnection {get; private set;}
    public LaunchConfig config { get; set; }
    public ServerSettings serverSettings { get; protected set; }
    abstract protected int ProtocolVersion { get; }

    /// <summary>
    /// True while the worker runs an action or actions are still queued. WaitUntilAllCallsFinish
    /// polls this.
    /// </summary>
    public bool IsProcessing { get { return processingNetwork || processQueue.Count > 0; } }

    /// <summary>
    /// When true, QueueNetworkCall runs each action at once on the calling thread and never touches
    /// the queue.
    /// </summary>
    public bool ForceSingleThreaded = false;

    internal Thread connectionThread;

    /// <summary>
    /// Pending actions for the worker thread. Enqueue and Dequeue happen under _locker.
    /// </summary>
    private SimplePriorityQueue<System.Action> processQueue = new SimplePriorityQueue<System.Action>();
    /// <summary>
    /// Volatile so the worker loop sees a shutdown request made from another thread.
    /// </summary>
    public volatile bool shouldRun = true;
    /// <summary>
    /// Set true before each action runs. Set false when the worker finds the queue empty and is
    /// about to wait, and when it ends.
    /// </summary>
    private bool processingNetwork = false;

    private readonly object _locker = new object();
    /// <summary>
    /// Auto-reset event that wakes the worker. A Set made while the worker is busy stays signalled,
    /// so the next WaitOne returns at once and no queued action is left waiting.
    /// </summary>
    private EventWaitHandle _wh = new AutoResetEvent(false);

    /// <summary>
    /// Checked at the start of each GetLogsInternal batch. Send resets it to false each time it
    /// starts.
    /// </summary>
    public bool cancelCurrent = false;
    /// <summary>
    /// One-shot handler for replies that look like HTML. Send clears it before invoking it on the
    /// main thread.
    /// </summary>
    public static DefaultDelegate onSuspectedFirewallBlock;

    /// <summary>
    /// Starts the connection's worker thread only once; later calls find connectionThread set and
    /// do nothing. The thread name uses serverSettings, so serverSettings must be assigned before
    /// this call.
    /// </summary>
    protected static void SetupConnection( GraphoServerConnection connection )
    {
        // Loom is initialized before the worker starts, because Send callers hand their results to
        // the main thread through Loom.QueueOnMainThread.
        Loom.Initialize();

        if ( connection.connectionThread == null )
        {
            connection.connectionThread = new Thread( connection.runQueue );
            connection.connectionThread.Name = "Connection " + connection.serverSettings.ServerName;
            connection.connectionThread.Start();

            // If the persistent game object exists, the connection is registered with a
            // ConnectionShutDown component on it.
            if ( Game.PersistentObjectExists() )
            {
                Game.PersistentObject.AddOrGetComponent<ConnectionShutDown>().RegisterConnection( connection );
            }
        }
    }

    /// <summary>
    /// Builds the launch configuration for the game and sets process-wide ServicePointManager
    /// options. Then, for each of the auth, game and log servers, it creates a new instance when
    /// the config has settings for it, or otherwise shuts down any running instance and waits for
    /// it.
    /// </summary>
    public static void InitServers( GameID gameID )
    {
        var config = new LaunchConfig( gameID);
        // Accept only valid server certificates:
        System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        // Caps concurrent HTTP connections to a single host at four.
        System.Net.ServicePointManager.DefaultConnectionLimit = 4;
        // Disable Expect-100 status:
        System.Net.ServicePointManager.Expect100Continue = false;

        if( config.AuthServerSettings != null )
        {
            AuthServer.CreateNewInstance( config );
        }
        else
        {
            if( AuthServer.hasInstance )
            {
                AuthServer.Instance.ShutDownAndWaitToFinish();
            }
        }
        if( config.GameServerSettings != null )
            GameServer.CreateNewInstance( config );
        else
        {
            if( GameServer.hasInstance )
            {
                GameServer.Instance.ShutDownAndWaitToFinish();
            }
        }
        if( config.LogServerSettings != null )
            LogServer.CreateNewInstance( config );
        else
        {
            if( LogServer.hasInstance )
            {
                LogServer.Instance.ShutDownAndWaitToFinish();
            }
        }

    }

    /// <summary>
    /// Blocks the calling thread until the game and log server queues are drained. Each wait spins,
    /// so calling this from the main thread freezes the game until they finish.
    /// </summary>
    public static void WaitForImportantSendsToComplete()
    {
        // In case of top player sends, need to wait so server stats are up to date
        if( GameServer.hasInstance )
        {
            GameServer.Instance.WaitUntilAllCallsFinish();
        }
        if( LogServer.hasInstance )
        {
            LogServer.Instance.WaitUntilAllCallsFinish();
        }
    }

    /// <summary>
    /// Stops the worker loop and drops every queued action that has not started. The signal wakes a
    /// worker that is waiting, so it can see shouldRun is false and exit.
    /// </summary>
    public void ShutDownQueue()
    {
        shouldRun = false;
        processQueue.Clear();
        SignalQueue();
    }

    /// <summary>
    /// Order matters here: the queue is stopped and drained before the subclass's ShutDown runs, so
    /// no queued action runs against a connection that has already shut down.
    /// </summary>
    public void ShutDownAndWaitToFinish()
    {
        ShutDownQueue();
        WaitUntilAllCallsFinish();
        ShutDown();
    }

    /// <summary>
    /// A request counts as failed if it threw, got no response, or got any status other than 200 or
    /// 205. For example, a 204 reply is treated as a failure.
    /// </summary>
    protected bool hasResponseFailed( HTTPRequest req )
    {
        return req.exception != null || req.response == null || (req.response.status != 200 && req.response.status != 205);
    }

    protected delegate void SendListener( GraphoResponsePacket packet, GraphoStatusCode resultCode);

    /// <summary>
    /// Blocking send of one packet, meant to run on the worker thread; every path ends by calling
    /// sendListener. When user is given and its AuthToken is null or shorter than two characters,
    /// the packet is not sent yet: AuthServer.CheckAuth is asked for a token, and the callback
    /// writes it into parameter 0 and calls Send again. Callers therefore reserve parameter 0 of
    /// user-bound packets for the auth token. The direct failure paths call sendListener without a
    /// null check, so it must not be null.
    /// </summary>
    protected void Send( User user, GraphoRequestPacket packet, SendListener sendListener, float timeOutSeconds = 100 /* seconds */, int tryCount = 0, bool requireAuth = true)
    {
        cancelCurrent = false;
        try
        {
            // When the device has no network, the connection is marked offline and the listener
            // gets ERROR without a request being made.
            if( !CheckConnection.InternetReachable )
            {
                connectionStatus = ServerConnectionStatus.OFFLINE;
                Debug.LogWarning("No internet connection");
                sendListener(null, GraphoStatusCode.ERROR);
                return;
            }
            if( user != null )
            {
                if(user.AuthToken == null || user.AuthToken.Length <= 1)
                {
                    // Local users have no server account, so no token can be fetched for them.
                    if( user.isLocal )
                    {
                        Debug.LogError("Trying to use servers with local user");
                        sendListener(null, GraphoStatusCode.ERROR);
                        return;
                    }
                        AuthServer.Instance.CheckAuth( user, ( authResult) =>
                        {
                            if( !string.IsNullOrEmpty( user.AuthToken) )
                            {
                                packet.SetParameter( 0, user.AuthToken);
                                Send( user, packet, sendListener, timeOutSeconds, tryCount, requireAuth);
                            }
                            else
                            {
                                // An invalid refresh token cannot be recovered by retrying, so
                                // AuthServer's logout listener is invoked before the failure is
                                // reported.
                                if( authResult == GraphoStatusCode.INVALIDREFRESHTOKEN )
                                {
                                    Debug.LogWarning("Invalid refresh token - need to log out!");
                                    AuthServer.Instance.InvokeLogoutListener();
                                }
                                if( sendListener != null)
                                    sendListener(null, authResult);
                            }
                        });
                    // The result for this call now arrives through the CheckAuth callback above.
                    return;
                }
            }
            // Serializes the packet for this connection's protocol version and posts it to the
            // server URL, with the command name as the last argument.
            var bData = packet.GetPacket(ProtocolVersion);
            HTTPRequest req = new HTTPRequest( "post", serverSettings.ServerURL, bData, packet.GetCommand().ToString());

            // Adds one millisecond of timeout per packet byte. For example, a 2,000-byte packet
            // with the default 100 seconds gets 102 seconds.
            timeOutSeconds += bData.Length * 0.001f;

            req.Send(timeOutSeconds, true);

            // Polls every 50 ms until the request finishes, keeping the calling thread blocked for
            // the whole round trip.
            while ( req.State != HTTPRequestState.Finished)
            {
                Thread.Sleep(50);
            }
            if( hasResponseFailed( req))
            {
                // Transport and HTTP status failures count against connection quality.
                ConnectionFail ();
                Debug.Log("Response failed: " + req.exception + (req.response != null ? " status " + req.response.status:""));
                sendListener(null, GraphoStatusCode.RESPONSEREFUSED );
                return;
            }

            GraphoStatusCode serverResult = GraphoStatusCode.OK;
            // Check for firewall block
            string responseText = req.response.Text;
            if( !string.IsNullOrEmpty( responseText))
            {
                // Any response text containing an html or body tag is treated as a page served in
                // place of the API response. The check is made on a lower-cased copy, so tag case
                // does not matter.
                responseText = responseText.ToLowerInvariant();
                if( responseText.Contains("<html>") ||
                    responseText.Contains("<body>") ||
                    responseText.Contains("</body>") ) {
                    Debug.LogWarning("HTML response for " + packet.GetCommand() + ": " + req.response.Text);
                    Debug.LogError("Received a HTML response, likely firewall or sign-in page..");
                    serverResult = GraphoStatusCode.ERROR;
                    if (onSuspectedFirewallBlock != null) {
                        // The handler is copied and the static field cleared before it is
                        // dispatched, so one registration fires at most once, on the main thread.
                        var callbackCopy = onSuspectedFirewallBlock;
                        onSuspectedFirewallBlock = null;
                        Loom.QueueOnMainThread(() => {
                            if(callbackCopy != null) {
                                callbackCopy.Invoke();
                            }
                        });
                    }
                }
            }

            GraphoResponsePacket response = null;
            if (serverResult == GraphoStatusCode.OK) {
                // Parses the raw bytes for the sent command and protocol version. A packet that
                // fails validation becomes ERROR.
                response = new GraphoResponsePacket(req.response.bytes, packet.GetCommand(), packet.protocolVersion);
                serverResult = response != null && response.IsValid ? response.serverResult : GraphoStatusCode.ERROR;
            }

            // An expired token gets exactly one renewal and resend. The resend passes tryCount+1,
            // so a second INVALIDAUTHTOKEN falls through and is reported to the listener.
            if (user != null && serverResult == GraphoStatusCode.INVALIDAUTHTOKEN && tryCount == 0)
            {
                // Auth has expired -- get new token from server
                user.AuthToken = null;
                AuthServer.Instance.CheckAuth( user, ( authResult) =>
                {
                    if( !string.IsNullOrEmpty( user.AuthToken) )
                    {
                        packet.SetParameter( 0, user.AuthToken);
                        Send( user, packet, sendListener, timeOutSeconds, tryCount+1, true);
                    }
                    else
                    {
                        if( authResult == GraphoStatusCode.INVALIDREFRESHTOKEN )
                        {
                            Debug.LogWarning("Invalid refresh token - need to log out!");
                            AuthServer.Instance.InvokeLogoutListener();
                        }
                        if( sendListener != null)
                            sendListener(null, authResult);
                    }
                });
                return;
            }

            // Only a missing response or ERROR counts as a failure. Other server codes, such as
            // INVALIDTOKEN, still prove the server answered and count as a success.
            if( response == null || serverResult == GraphoStatusCode.ERROR)
            {
                ConnectionFail ();
            }
            else
            {
                ConnectionSuccess ();
            }

            sendListener(response, serverResult);
        }
        catch (Exception e)
        {
            // Any exception during the send or parse is reported to the listener as
            // RESPONSEREFUSED.
            Debug.LogException(e);
            sendListener(null, GraphoStatusCode.RESPONSEREFUSED);
        }
    }

    /// <summary>
    /// Failures are ignored while already offline. Otherwise each failure lowers the score, and
    /// reaching -2 switches to offline with PoorConnection set. For example, from 0 two failures in
    /// a row go offline; from the cap of 5 it takes seven.
    /// </summary>
    private void ConnectionFail(  )
    {
        if( connectionStatus == ServerConnectionStatus.OFFLINE )
        {
            return;
        }
        connectionQuality--;
        if( connectionQuality <= -2 )
        {
            connectionQuality = 0;
            PoorConnection = true;
            connectionStatus = ServerConnectionStatus.OFFLINE;
            Debug.LogWarning("Connection is now offline");
        }
    }

    /// <summary>
    /// Each success marks the connection online and raises the score up to 5. While PoorConnection
    /// is set, five successes after going offline (0 to 5) clear it and reset the score to 0.
    /// </summary>
    private void ConnectionSuccess()
    {
        if( connectionStatus != ServerConnectionStatus.ONLINE )
        {
            connectionStatus = ServerConnectionStatus.ONLINE;
        }
        if( connectionQuality < 5 )
        {
            connectionQuality++;
        }
        if( PoorConnection && connectionQuality >= 5 )
        {
            PoorConnection = false;
            connectionQuality = 0;
        }
    }

    /// <summary>
    /// Reflects only whether the device has network access, not whether this server has been
    /// answering.
    /// </summary>
    protected bool ServerConnectionAvailable
    {
        get
        {
            return CheckConnection.InternetReachable;
        }
    }

    /// <summary>
    /// True after ConnectionFail has gone offline, or after Send found no network. The next
    /// successful response clears it.
    /// </summary>
    public bool ServerUnReachable() {
        return connectionStatus == ServerConnectionStatus.OFFLINE;
    }

    /**
     * Add a Network call onto the queue to be executed.
     * By default, this runs the queue in a single separate thread, like the server requests do.
     */
    public void QueueNetworkCall (System.Action enumerator, double priority = NORMAL_PRIORITY)
    {
        // In single-threaded mode the action runs synchronously on the caller's thread, so the
        // priority is ignored.
        if (ForceSingleThreaded) {
            enumerator ();
            return;
        }


        lock (_locker) {
            // The priority is stored as a float, so fractional priorities keep their order.
            processQueue.Enqueue(enumerator, (float)priority);
        }

        _wh.Set ();
    }

    internal void SignalQueue()
    {
        _wh.Set ();
    }

    /// <summary>
    /// Worker thread body. It dequeues one action at a time under the lock but runs it outside the
    /// lock, so other threads can keep queueing while a long Send blocks. An exception from an
    /// action is logged and the loop goes on to the next one.
    /// </summary>
    internal void runQueue()
    {
        ErrorLog.LogWithoutConsole("Network thread started " + GetType());
        while (shouldRun) {

            System.Action work = null;
            lock (_locker) {
                if (processQueue.Count > 0) {
                    work = processQueue.Dequeue ();
                }
            }

            if (work != null) {
                processingNetwork = true;
                try {
                    work ();
                }
                catch (Exception ex) {
                    Debug.LogError ("Networking error: " + ex);
                }
            }
            else {
                processingNetwork = false;
                // Sleeps until QueueNetworkCall, SignalQueue or ShutDownQueue sets the event.
                _wh.WaitOne ();
            }
        }

        processingNetwork = false;
        ErrorLog.LogWithoutConsole("<color=olive>Network thread ended " + GetType() + "</color>");
    }

    /// <summary>
    /// Spin-waits in steps of 10 ms, using the value of NORMAL_PRIORITY as the sleep time.
    /// </summary>
    public void WaitUntilAllCallsFinish()
    {
        while (IsProcessing)
        {
            Thread.Sleep( NORMAL_PRIORITY );
        }
    }

    /// <summary>
    /// Result values reported through InitializeConnectionCallback.
    /// </summary>
    public enum InitializeConnectionResult {
        succeeded,
        connectiondown,
        otherfailure
    }

    public delegate void GetServerTimeCallback(GraphoStatusCode result, DateTime serverTime);

    /// <summary>
    /// Asks the server for its clock with a 10-second base timeout and no user, so no auth token is
    /// used or renewed. The callback always runs on the main thread and gets DateTime.MinValue on
    /// any failure.
    /// </summary>
    public void GetServerTime(GetServerTimeCallback callback)
    {
        if( Game.IsDebugBuild) Debug.Log("Get server time from " + serverSettings.ServerURL);
        GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.BEACONGETTIME);

        Send( null, request,
            ( response,  serverResult) =>
            {
                if( response == null || serverResult == GraphoStatusCode.ERROR) {
                    Loom.QueueOnMainThread(()=>callback(GraphoStatusCode.ERROR, DateTime.MinValue));
                    return;
                }

                if( serverResult != GraphoStatusCode.OK){
                    Loom.QueueOnMainThread(()=> callback(serverResult, DateTime.MinValue));
                    return;
                }
                var serverTime = response.GetNextParameter<DateTime>();

                Loom.QueueOnMainThread(()=> callback(GraphoStatusCode.OK, serverTime));
            }, 10);
    }

    /// <summary>
    /// Uploads one batch of log files from LogsToSend and, if the batch was cut short by
    /// maxBatchSize, queues itself again for the rest. The callback fires once, after the last
    /// batch or the first failure. LogsToSend is shared with other code and is locked for every
    /// read and removal. The packet carries the auth token directly and Send gets no user, so an
    /// expired token is not renewed here.
    /// </summary>
    protected void SendLogs(GraphoServerCommands command, HashSet<FileInfo> LogsToSend, SendLogsCallback callback,
        Player player, string unsynchedDir, string synchedDir, bool miniLogs, User user, User.PlayerToken playerToken, int maxBatchSize)
    {
        // Read-only players skip the upload and report OK, which is also how a NOSPACE reply stops
        // later uploads.
        if (player.readOnly) {
            try {
                Loom.QueueOnMainThread(() => {
                    if (callback != null) {
                        callback(GraphoStatusCode.OK, user, player);
                    }
                });
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
            return;
        }
        lock (LogsToSend) {
            if (LogsToSend.Count <= 0) {
                if (callback != null) {
                    Loom.QueueOnMainThread(() => {
                        callback(GraphoStatusCode.OK, user, player);
                    });
                }
                return;
            }
            Debug.Log("Sending " + LogsToSend.Count + " logs of player " + player.playerID + " " + command);
        }

        int dataSize = 0;

        List<byte[]> logList = new List<byte[]>();

        List<FileInfo> logFiles = new List<FileInfo>();

        lock (LogsToSend) {
            // Reads files until the running total exceeds maxBatchSize. The file that crosses the
            // limit is still included, so a batch can be larger than the limit. For example, with
            // a limit of 10,000 and files of 6,000, 5,000 and 3,000 bytes, the first two (11,000
            // bytes) are sent. Files that read back as zero bytes are skipped but stay in the set.
            foreach (var logFile in LogsToSend) {
                try {
                    var logBytes = FileOperations.ReadBinaryFileRaw(logFile);
                    if (logBytes.Length > 0) {
                        dataSize += logBytes.Length;
                        logList.Add(logBytes);
                        logFiles.Add(logFile);
                        if (dataSize > maxBatchSize) {
                            break;
                        }
                    }
                }
                catch (Exception ex) {
                    // A read error whose message contains "is empty" leads to deleting the file
                    // only if it really has zero length. Other errors are logged and that file is
                    // skipped.
                    if (ex.Message.Contains("is empty")) {
                        if (logFile.Length == 0) {
                            logFile.Delete();
                        }
                    }
                    else {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        // Nothing readable was found, so no request is sent and INCONSISTENTDATA is reported.
        if (logFiles.Count == 0) {
            if (callback != null) {
                Loom.QueueOnMainThread(() => {
                    callback(GraphoStatusCode.INCONSISTENTDATA, user, player);
                });
            }

            return;
        }

        if (Game.IsDebugBuild) Debug.Log($"Sending {logFiles.Count} logs ({dataSize} bytes) of player {player.playerID}");

        // Packet layout: auth token, player id, optional player token, file count, then a name and
        // a byte array for each file, in the same order as logFiles.
        var req = new GraphoRequestPacket(command);
        req.AddParameter(user.AuthToken);
        req.AddParameter(player.playerID);
        if (playerToken != null) {
            req.AddParameter(playerToken.GetToken());
        }

        req.AddParameter(logList.Count);
        for (int i = 0; i < logList.Count; i++) {
            req.AddParameter(logFiles[i].Name);
            req.AddParameter(logList[i]);
        }

        Send( null, req,
            ( response,  serverResult) =>
            {
                if( response == null || serverResult == GraphoStatusCode.ERROR ) {
                    if( callback != null) {
                        Loom.QueueOnMainThread(()=> {
                            callback(GraphoStatusCode.ERROR, user, player);
                        });
                    }
                    return;
                }

                // Token rejections clear the user's player token before the code is passed back.
                if (
                    serverResult == GraphoStatusCode.INVALIDACCESSKEY ||
                    serverResult == GraphoStatusCode.TOKENEXPIRED ||
                    serverResult == GraphoStatusCode.INVALIDTOKEN
                ) {
                    user.playerToken = null;
                    if (callback != null) {
                        Loom.QueueOnMainThread(() => {
                            callback(serverResult, user, player);
                        });
                    }
                    return;
                }

                AuthServer.Instance.AuthSuccess();

                // NOSPACE marks the player read-only and reports OK. The files stay unsynched and
                // later calls return at the read-only check.
                if( serverResult == GraphoStatusCode.NOSPACE)
                {
                    player.readOnly = true;
                    if( callback != null) {
                        Loom.QueueOnMainThread(()=> {
                            if( callback != null) callback(GraphoStatusCode.OK, user, player);
                        });
                    }
                    return;
                }

                if(serverResult != GraphoStatusCode.OK)
                {
                    Debug.LogWarning("Log sending failed: "+serverResult);
                    if( callback != null) {
                        Loom.QueueOnMainThread(()=> {
                            callback(serverResult, user, player);
                        });
                    }
                    return;
                }

                // The reply carries two stamps: the server's downloaded-log stamp, then its
                // latest-log stamp. The local latest-on-server stamp always takes the second
                // value. The local downloaded stamp is moved up to it only when the server's
                // downloaded stamp equals the local one or is the zero Java millisecond time.
                DateTime downloadedLog = response.GetNextParameter<DateTime>();
                DateTime latestLog = response.GetNextParameter<DateTime>();
                if (miniLogs) {
                    player.LatestMinilogOnServer = latestLog;
                    if (downloadedLog == player.LatestDownloadedMinilog || downloadedLog.Equals(GraphoResponsePacket.ConvertJavaMilliSecondToDateTime(0))) {
                        player.LatestDownloadedMinilog = player.LatestMinilogOnServer;
                    }
                }
                else {
                    player.LatestLogOnServer = latestLog;
                    if (downloadedLog == player.LatestDownloadedLog || downloadedLog.Equals(GraphoResponsePacket.ConvertJavaMilliSecondToDateTime(0))) {
                        player.LatestDownloadedLog = player.LatestLogOnServer;
                    }
                }

                Debug.Log("Logs sent successfully.");

                for (int i = 0; i < logFiles.Count; i++) {
                    try {
                        var oldFile = logFiles[i];
                        if (oldFile.Length > 20000) {
                            // Too large file, not allowed on server
                            oldFile.Delete();
                        }
                        else {
                            // The synched path is built by replacing unsynchedDir with synchedDir
                            // in the full path. When a file with that name is already there, the
                            // larger file wins; the uploaded file replaces it only if it is
                            // strictly longer.
                            var newFile = new FileInfo(oldFile.FullName.Replace(unsynchedDir, synchedDir));
                            if (newFile.Exists) {
                                if (oldFile.Length > newFile.Length) {
                                    newFile.Delete();
                                    // Refresh makes the FileInfo forget the deleted file before
                                    // the move, which needs the destination to be free.
                                    newFile.Refresh();
                                    oldFile.MoveTo(newFile.FullName);
                                }
                                else {
                                    oldFile.Delete();
                                }
                            }
                            else {
                                if (!newFile.Directory.Exists) {
                                    newFile.Directory.Create();
                                }
                                try {
                                    oldFile.MoveTo(newFile.FullName);
                                }
                                catch (IOException ex) {
                                    Debug.LogException(ex);
                                }
                            }
                        }
                        // A file is removed from the set even if the inner MoveTo failed. If
                        // another IOException happens first, the file stays queued for a later
                        // batch.
                        lock (LogsToSend) {
                            LogsToSend.Remove(oldFile);
                        }
                    }
                    catch (IOException ex) {
                        Debug.LogException(ex);
                    }
                }

                // dataSize above the limit means the loop stopped early, so remaining files are
                // sent by a newly queued call. The callback is left for that call to report.
                if (dataSize > maxBatchSize && LogsToSend.Count > 0) {
                    QueueNetworkCall(() => {
                        SendLogs(command, LogsToSend, callback, player, unsynchedDir, synchedDir, miniLogs, user, playerToken, maxBatchSize);
                    });
                    return;
                }

                if( callback != null) {
                    Loom.QueueOnMainThread(() => {
                        callback(serverResult, user, player);
                    });
                }
            });
    }

    /// <summary>
    /// Result of a log upload. It is always invoked on the main thread.
    /// </summary>
    public delegate void SendLogsCallback(GraphoStatusCode result, User user, Player player);

    /**
    * This class is used when logServer downloads logs in a batch of information
    */
    public abstract class ILogServer : GraphoServerConnection {

        /// <summary>
        /// The cursor passed back is where the next download should start. It is null after a
        /// cancel or request error, and it is the original cursor when the download step fails.
        /// </summary>
        public delegate void GetLogsCallback(GraphoStatusCode result, Player player, string cursor);

        public abstract void GetLogs( Player player, string cursor, GetLogsCallback callback, BoolDelegate logDownloadUpdate = null);

        /// <summary>
        /// Downloads one batch of logs and calls itself with the new cursor while the server
        /// reports more and batchesDownloaded is below maxBatchesToDownload. For example, starting
        /// at 0 with a maximum of 3 makes at most four requests. Downloaded files are appended to
        /// newLogs across all batches. Send gets the current user, so an expired token is renewed
        /// once.
        /// </summary>
        protected void GetLogsInternal( Player player, List<FileInfo> newLogs, string cursor, GetLogsCallback callback, BoolDelegate DownloadUpdate, int batchSize, GraphoServerCommands command,  bool minilogs, DirectoryInfo downloadDir, User.PlayerToken playerToken, int batchesDownloaded, int maxBatchesToDownload)
        {
            // Cancellation is checked only between batches. The flag is reset here and the run
            // ends with TIMEOUT.
            if (cancelCurrent) {
                cancelCurrent = false;
                Debug.Log("Canceled GetLogsInternal");
                Loom.QueueOnMainThread(() => {
                    callback(GraphoStatusCode.TIMEOUT, player, null);
                });
                return;
            }
            var req = new GraphoRequestPacket(command);
            req.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            req.AddParameter(player.playerID);
            // A mini log that fails to download is tried again; a failed game log is skipped.
            AsyncFileDownloader.ErrorType downloadErrorType = AsyncFileDownloader.ErrorType.RETRY;
            // Only full-log requests carry a player-token parameter, sent as an empty string when
            // there is no token. Minilog requests omit it, so the two commands have different
            // parameter layouts.
            if (!minilogs) {
                downloadErrorType = AsyncFileDownloader.ErrorType.CONTINUE;
                if (playerToken != null) {
                    req.AddParameter(playerToken.GetToken());
                }
                else {
                    req.AddParameter(string.Empty);
                }

            }
            req.AddParameter(cursor);
            req.AddParameter(batchSize);

            Send( UserHandler.Instance.CurrentUser, req,
                ( response,  serverResult) =>
                {
                    if( response == null || serverResult == GraphoStatusCode.ERROR ) {
                        Loom.QueueOnMainThread(()=>callback(GraphoStatusCode.ERROR, player, null));
                        return;
                    }
                    AuthServer.Instance.AuthSuccess();
                    if( serverResult != GraphoStatusCode.OK)
                    {
                        Debug.LogWarning("Failed to download logs: "+serverResult);
                        Loom.QueueOnMainThread(()=>callback(serverResult, player, null));
                        return;
                    }

                    // Reply layout: new cursor, row count, then a length (read as long and
                    // narrowed to int) and a link for each row, then the last log stamp and a
                    // more-available flag.
                    string newCursor = response.GetNextParameter<string>();
                    int rows = response.GetNextParameter<int>();

                    List<FileDownload> downloadLinks = new List<FileDownload>(rows);
                    if( rows > 0)
                    {
                        for (int i = 0; i < rows; i++)
                        {
                            int logLength = (int)response.GetNextParameter<long>();
                            string logLink = response.GetNextParameter<string>();
                            FileDownload download = new FileDownload(logLink, null, logLength, null);
                            downloadLinks.Add(download);
                        }
                    }

                    DateTime lastLogStamp = response.GetNextParameter<DateTime>();
                    bool moreLogsAvailable = response.GetNextParameter<bool>();

                    if( downloadLinks.Count > 0)
                    {
                        try {
                            DownloadLogLinks(downloadErrorType, downloadDir, downloadLinks, DownloadUpdate, newLogs,
                                (bool result) => {
                                    // After a successful download the local downloaded stamp takes
                                    // the batch's last stamp. The latest-on-server stamp is only
                                    // raised, never lowered.
                                    if (result) {
                                        if (minilogs) {
                                            player.LatestDownloadedMinilog = lastLogStamp;
                                            if (lastLogStamp > player.LatestMinilogOnServer) {
                                                player.LatestMinilogOnServer = lastLogStamp;
                                            }
                                        }
                                        else {
                                            player.LatestDownloadedLog = lastLogStamp;
                                            if (lastLogStamp > player.LatestLogOnServer) {
                                                player.LatestLogOnServer = lastLogStamp;
                                            }
                                        }

                                        if (moreLogsAvailable && batchesDownloaded < maxBatchesToDownload) {
                                            GetLogsInternal(player, newLogs, newCursor, callback, DownloadUpdate,
                                                batchSize, command, minilogs, downloadDir, playerToken, batchesDownloaded + 1, maxBatchesToDownload);
                                        }
                                        else {
                                            Loom.QueueOnMainThread(() => {
                                                callback(serverResult, player, newCursor);
                                            });
                                        }
                                    }
                                    else {
                                        Loom.QueueOnMainThread(() => {
                                            callback(GraphoStatusCode.RESPONSEREFUSED, player, cursor);
                                        });
                                    }
                                });
                        }
                        catch (Exception ex) {
                            Debug.LogException(ex);
                            Loom.QueueOnMainThread(() => {
                                callback(GraphoStatusCode.RESPONSEREFUSED, player, cursor);
                            });
                        }
                    }
                    else
                    {
                        // With nothing to download, a downloaded stamp that still holds the
                        // default DateTime is set to the Unix epoch.
                        if( minilogs) {
                            if (player.LatestDownloadedMinilog.Ticks == 0) {
                                player.LatestDownloadedMinilog =
                                        DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSeconds(0L);
                            }
                        }
                        else
                        {
                            if (player.LatestDownloadedLog.Ticks == 0)
                            {
                                player.LatestDownloadedLog =
                                        DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSeconds(0L);
                            }
                        }
                        Loom.QueueOnMainThread(()=> {
                            callback(serverResult, player, newCursor);
                        });
                    }
                });
        }

        /// <summary>
        /// Appends a separator before the prefix test so that a sibling such as "logs2" does not
        /// match a directory named "logs". FullName is already resolved, so names containing ".."
        /// or absolute paths that lead outside the directory fail the ordinal, case-sensitive
        /// check.
        /// </summary>
        private static bool IsInsideDirectory(DirectoryInfo dir, FileInfo file)
        {
            string basePath = dir.FullName;
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return file.FullName.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Downloads each link to its own temporary file in the cache, then unpacks each file into
        /// downloadDir and deletes it. The callback is invoked exactly once with the outcome, as
        /// long as downloadLinks is non-empty, which GetLogsInternal makes sure of.
        /// </summary>
        private void DownloadLogLinks(AsyncFileDownloader.ErrorType errortype, DirectoryInfo downloadDir, List<FileDownload> downloadLinks, BoolDelegate downloadUpdate, List<FileInfo> newLogs, BoolDelegate callback)
        {
            downloadDir.Create();
            var dloader = new AsyncFileDownloader(errortype, downloadUpdate);
            var linksList = new List<FileDownload>(downloadLinks.Count);
            // Walks the links backwards, so downloads are requested in reverse order from the
            // server's list. The name combines the current ticks with a random file name, so links
            // get different temporary paths.
            for (var i = downloadLinks.Count - 1; i >= 0; --i) {
                FileDownload item = downloadLinks[i];
                var tempFile = new FileInfo(Path.Combine(DataStorage.Instance.TemporaryCachePath, "gglogs_" + DateTime.Now.Ticks+"_"+Path.GetRandomFileName()));
                item.destinationFilePath = tempFile.FullName;
                linksList.Add(item);
            }
            if( linksList.Count > 0)
            {
                dloader.DownloadFilesAsync(null, linksList, (result, downloaded, totalCount) =>
                {
                    try {
                        if (result)
                        {
                            foreach (var it in linksList)
                            {
                                FileInfo infoLogFile = new FileInfo(it.destinationFilePath);

                                if (!infoLogFile.Exists)
                                {
                                    Debug.LogWarning("Log file " + infoLogFile.FullName + " does not exist");
                                    continue;
                                }

                                using (var br = new BinaryReader(File.OpenRead(it.destinationFilePath))){
                                    // Each downloaded file is a sequence of records, each holding
                                    // a big-endian int32 name length, the UTF-8 name, a big-endian
                                    // int32 content length, and the content.
                                    while ( br.BaseStream.Position != br.BaseStream.Length )
                                    {
                                        int nLenFName = Assets.shared.Script.Graphotools.BinaryReaderBigEndian.
                                            ReadInt32BE(br);
                                        byte[] asName = br.ReadBytes(nLenFName);
                                        string strName = System.Text.Encoding.UTF8.GetString(asName);

                                        int nLenLog = Assets.shared.Script.Graphotools.BinaryReaderBigEndian.
                                            ReadInt32BE(br);
                                        byte[] asContent = br.ReadBytes(nLenLog);
                                        var infoFile = new FileInfo(Path.Combine(downloadDir.FullName, strName));

                                        if (!IsInsideDirectory(downloadDir, infoFile))
                                        {
                                            Debug.LogWarning("Skipping log entry with invalid name " + strName);
                                            continue;
                                        }

                                        // An entry is written only when no local file exists or
                                        // the local one is shorter than the entry. This keeps an
                                        // equal or larger copy already in the directory.
                                        if (!infoFile.Exists || infoFile.Length < nLenLog)
                                        {
                                            FileOperations.WriteBinaryFileRaw(infoFile, asContent,0);
                                            newLogs.Add(infoFile);
                                        }
                                    }
                                }
                                File.Delete(it.destinationFilePath);
                            }
                        }
                        else {
                            // A failed download leaves temporary files in place and reports false
                            // through the final callback below.
                            Debug.LogWarning(string.Format("Failed to download logs, {0} / {1} downloaded", downloaded, totalCount));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error while unpacking reports false once and skips the normal
                        // callback.
                        Debug.LogException(ex);
                        callback(false);
                        return;
                    }

                    callback(result);
                });
            }
        }
    }

    /// <summary>
    /// Callback type taking an InitializeConnectionResult.
    /// </summary>
    public delegate void InitializeConnectionCallback(InitializeConnectionResult result);
}
}
