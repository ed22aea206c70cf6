/*
 * Holds the parts of a server address and rebuilds ServerURL from them. The constructor and every
 * setter call SetServerAddress, so the URL always matches the latest parts.
 */
using UnityEngine;
using QuateVia;

/// <summary>
/// Contains server IP / port settings.
/// </summary>
public class ServerSettings {
    private string _serverProtocol;
    private string _serverName;
    private int _serverPort;
    private string _serverPath;

    public string ServerProtocol {
        get {
            return _serverProtocol;
        }
        set {
            _serverProtocol = value;
            SetServerAddress();
        }
    }

    public string ServerName {
        get {
            return _serverName;
        }
        set {
            _serverName = value;
            SetServerAddress();
        }
    }

    public int ServerPort {
        get {
            return _serverPort;
        }
        set {
            _serverPort = value;
            SetServerAddress();
        }
    }

    public string ServerPath {
        get {
            return _serverPath;
        }
        set {
            _serverPath = value;
            SetServerAddress();
        }
    }

    private void SetServerAddress() {
        // The port is always written, and a null part formats as empty text, so a null path leaves
        // a trailing slash.
        this.ServerURL = string.Format(@"{0}://{1}:{2}/{3}", this.ServerProtocol, this.ServerName, this.ServerPort, this.ServerPath);
    }

    public string ServerURL {
        get; private set;
    }

    public ServerSettings(string protocol, string name, int port, string path) {
        _serverProtocol = protocol;
        _serverName = name;
        _serverPort = port;
        _serverPath = path;

        SetServerAddress();
    }

    public bool isLocalTestServer {
        get {
            // A case-sensitive substring test on the host name, which is never treated as local
            // when it is null.
            return _serverName != null && _serverName.Contains("localhost");
        }
    }
}
