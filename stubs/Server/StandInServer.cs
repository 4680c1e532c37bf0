// Stand-in for the servers MelnoDor talks to: the site's app_setting.php, the session server (TCP)
// and the grid file server, all served on 127.0.0.1 from a small data file (see data.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MelnoDor.StandIn
{
    public sealed class StandInServer : IDisposable
    {
        const string SiteHost = "www.download.example";
        const string GridHost = "grid.download.example";

        sealed class User
        {
            public string Password;
            public bool Active;
        }

        sealed class Product
        {
            public uint Type;
            public ulong Idx;
            public ulong Idx_;
            public bool Folder;
            public string FolderName;
            public List<ServedFile> Files = new List<ServedFile>();
        }

        sealed class ServedFile
        {
            public ulong BoardFileIndex;
            public ulong Number;
            public long Size;
            public string Name;
            public string ServerName;
            public int Pre = 4;
            public int Down = 4;
            public bool GridFail;
        }

        readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        readonly List<Product> _products = new List<Product>();
        readonly Dictionary<ulong, ServedFile> _byIndex = new Dictionary<ulong, ServedFile>();
        readonly Dictionary<string, ServedFile> _byServerName = new Dictionary<string, ServedFile>();
        readonly Dictionary<string, TcpClient> _logins = new Dictionary<string, TcpClient>();
        readonly HashSet<TcpClient> _connections = new HashSet<TcpClient>();
        readonly TcpListener _http;
        readonly TcpListener _session;
        readonly int _rateKBps;
        volatile bool _disposed;

        public int HttpPort { get; }
        public int SessionPort { get; }
        public int Pings => _pings; // keep-alive pings received, all connections
        int _pings;

        public StandInServer(string dataFile, int httpPort = 0, int rateKBps = 0)
        {
            Load(dataFile);
            _rateKBps = rateKBps;
            _http = new TcpListener(IPAddress.Loopback, httpPort);
            _session = new TcpListener(IPAddress.Loopback, 0);
            _http.Start();
            try
            {
                _session.Start();
            }
            catch
            {
                _http.Stop();
                throw;
            }
            HttpPort = ((IPEndPoint)_http.LocalEndpoint).Port;
            SessionPort = ((IPEndPoint)_session.LocalEndpoint).Port;
            StartThread(() => AcceptLoop(_http, ServeHttp));
            StartThread(() => AcceptLoop(_session, ServeSession));
        }

        public void Dispose()
        {
            _disposed = true;
            _http.Stop();
            _session.Stop();
            lock (_connections)
            {
                foreach (TcpClient client in _connections)
                {
                    Drop(client);
                }
                _connections.Clear();
            }
        }

        // the served content of file <number>: byte i depends only on (number, i)
        public static byte[] FileBytes(ulong number, long offset, int count)
        {
            byte[] buf = new byte[count];
            Fill(number, offset, buf, count);
            return buf;
        }

        static void Fill(ulong number, long offset, byte[] buf, int count)
        {
            ulong seed = number * 0xD6E8FEB86659FD93UL;
            for (int i = 0; i < count; i++)
            {
                ulong x = (ulong)(offset + i) * 0x9E3779B97F4A7C15UL + seed;
                x ^= x >> 32;
                x *= 0xBF58476D1CE4E5B9UL;
                buf[i] = (byte)(x >> 29);
            }
        }

        static string ServerName(ulong number, string name)
        {
            string hash = Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes(number.ToString())));
            return hash.Substring(0, 16) + "_" + name;
        }

        void Load(string dataFile)
        {
            Product product = null;
            string[] lines = File.ReadAllLines(dataFile);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (t[0] == "user" && t.Length == 4)
                    {
                        _users[t[1]] = new User { Password = t[2], Active = t[3] == "active" };
                    }
                    else if (t[0] == "product" && t.Length == 6)
                    {
                        product = new Product
                        {
                            Type = uint.Parse(t[1]),
                            Idx = ulong.Parse(t[2]),
                            Idx_ = ulong.Parse(t[3]),
                            Folder = t[4] == "folder",
                            FolderName = t[5] == "-" ? "" : t[5]
                        };
                        _products.Add(product);
                    }
                    else if (t[0] == "file" && t.Length >= 5 && product != null)
                    {
                        ServedFile file = new ServedFile
                        {
                            BoardFileIndex = ulong.Parse(t[1]),
                            Number = ulong.Parse(t[2]),
                            Size = long.Parse(t[3]),
                            Name = t[4],
                            ServerName = ServerName(ulong.Parse(t[2]), t[4])
                        };
                        foreach (string option in t.Skip(5))
                        {
                            if (option.StartsWith("pre="))
                            {
                                file.Pre = int.Parse(option.Substring(4));
                            }
                            else if (option.StartsWith("down="))
                            {
                                file.Down = int.Parse(option.Substring(5));
                            }
                            else if (option == "grid=fail")
                            {
                                file.GridFail = true;
                            }
                            else
                            {
                                throw new FormatException("unknown option " + option);
                            }
                        }
                        product.Files.Add(file);
                        _byIndex[file.BoardFileIndex] = file;
                        _byServerName[file.ServerName] = file;
                    }
                    else
                    {
                        throw new FormatException("unknown line");
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    throw new FormatException($"{dataFile}:{n + 1}: {e.Message}: {line}");
                }
            }
        }

        static void StartThread(Action action)
        {
            new Thread(() => action()) { IsBackground = true }.Start();
        }

        void AcceptLoop(TcpListener listener, Action<TcpClient> serve)
        {
            while (!_disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (_disposed)
                    {
                        return;
                    }
                    continue;
                }
                lock (_connections)
                {
                    if (_disposed)
                    {
                        client.Close();
                        return;
                    }
                    _connections.Add(client);
                }
                StartThread(() =>
                {
                    try
                    {
                        serve(client);
                    }
                    catch (Exception)
                    {
                        // the peer went away or sent garbage: just drop the connection
                    }
                    finally
                    {
                        lock (_connections)
                        {
                            _connections.Remove(client);
                        }
                        client.Close();
                    }
                });
            }
        }

        static void Drop(TcpClient client)
        {
            try
            {
                client.Client?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            client.Close();
        }

        static bool IsAlive(TcpClient client)
        {
            try
            {
                Socket s = client.Client;
                return s != null && !(s.Poll(0, SelectMode.SelectRead) && s.Available == 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ---- HTTP: app_setting.php and the grid file server ----

        void ServeHttp(TcpClient client)
        {
            client.ReceiveTimeout = 15000;
            NetworkStream stream = client.GetStream();
            string head = ReadHead(stream);
            if (head == null)
            {
                return;
            }
            string[] lines = head.Split("\r\n");
            string[] request = lines[0].Split(' ');
            if (request.Length < 3)
            {
                SendText(stream, 400, "Bad Request", "bad request\n");
                return;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }

            string target = request[1];
            string host;
            string path;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                int slash = target.IndexOf('/', 7);
                host = slash < 0 ? target.Substring(7) : target.Substring(7, slash - 7);
                path = slash < 0 ? "/" : target.Substring(slash);
            }
            else
            {
                host = headers.GetValueOrDefault("Host", "");
                path = target;
            }
            int colonAt = host.IndexOf(':');
            host = (colonAt < 0 ? host : host.Substring(0, colonAt)).ToLowerInvariant();
            int query = path.IndexOf('?');
            path = query < 0 ? path : path.Substring(0, query);

            if (host == SiteHost && path == "/mmsv/app_setting.php")
            {
                SendText(stream, 200, "OK", $"127.0.0.1:{SessionPort}\n");
            }
            else if (host == GridHost && path.Length > 1
                && _byServerName.TryGetValue(Uri.UnescapeDataString(path.Substring(1)), out ServedFile file))
            {
                ServeGrid(stream, file, headers);
            }
            else
            {
                SendText(stream, 404, "Not Found", "not found\n");
            }
        }

        static string ReadHead(Stream stream)
        {
            List<byte> head = new List<byte>();
            while (head.Count < 65536)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.Add((byte)b);
                int n = head.Count;
                if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                {
                    return Encoding.UTF8.GetString(head.ToArray(), 0, n - 4);
                }
            }
            return null;
        }

        static void WriteHead(Stream stream, int status, string reason, string type, long length, string extra)
        {
            string head = $"HTTP/1.1 {status} {reason}\r\nContent-Type: {type}\r\nContent-Length: {length}\r\n"
                + extra + "Connection: close\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head));
        }

        static void SendText(Stream stream, int status, string reason, string text, string extra = "")
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            WriteHead(stream, status, reason, "text/plain; charset=utf-8", body.Length, extra);
            stream.Write(body);
        }

        void ServeGrid(Stream stream, ServedFile file, Dictionary<string, string> headers)
        {
            if (file.GridFail && headers.GetValueOrDefault("User-Agent", "").StartsWith("mgrid"))
            {
                SendText(stream, 503, "Service Unavailable", "grid unavailable\n");
                return;
            }
            long start = 0;
            long end = file.Size - 1;
            int status = 200;
            string extra = "Accept-Ranges: bytes\r\n";
            if (headers.TryGetValue("Range", out string range) && range.StartsWith("bytes="))
            {
                // bytes=N- : from N to the end
                if (!long.TryParse(range.Substring(6).Split('-')[0], out start) || start >= file.Size)
                {
                    SendText(stream, 416, "Range Not Satisfiable", "range not satisfiable\n",
                        $"Content-Range: bytes */{file.Size}\r\n");
                    return;
                }
                status = 206;
                extra += $"Content-Range: bytes {start}-{end}/{file.Size}\r\n";
            }
            WriteHead(stream, status, status == 206 ? "Partial Content" : "OK", "application/octet-stream", end - start + 1, extra);
            int chunk = _rateKBps > 0 ? Math.Max(1, _rateKBps * 1024 / 10) : 65536;
            byte[] buf = new byte[chunk];
            for (long pos = start; pos <= end && !_disposed; )
            {
                int n = (int)Math.Min(chunk, end + 1 - pos);
                Fill(file.Number, pos, buf, n);
                stream.Write(buf, 0, n);
                pos += n;
                if (_rateKBps > 0)
                {
                    Thread.Sleep(100);
                }
            }
        }

        // ---- session server ----

        void ServeSession(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            string loggedIn = null;
            try
            {
                while (Packet.Read(stream, out MESSAGE_TYPE type, out byte[] body))
                {
                    ServedFile file;
                    switch (type)
                    {
                        case MESSAGE_TYPE.CHK_AUTH:
                            INFOAUTH auth = Packet.FromBytes<INFOAUTH>(body);
                            auth.nResult = (int)Login(client, auth, ref loggedIn);
                            Packet.Write(stream, type, Packet.ToBytes(auth));
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNLIST:
                            string list = loggedIn == null ? "" : DownList(Utils.ByteToString(body).Trim());
                            Packet.Write(stream, type, Encoding.UTF8.GetBytes(list));
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNPRE:
                            LOADPREDOWN pre = Packet.FromBytes<LOADPREDOWN>(body);
                            if (_byIndex.TryGetValue(pre.nFileIdx, out file))
                            {
                                pre.nResult = file.Pre;
                                pre.nFileNo = file.Number;
                                pre.nFileRealSize = (ulong)file.Size;
                            }
                            else
                            {
                                pre.nResult = 1;
                            }
                            Packet.Write(stream, type, Packet.ToBytes(pre));
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNLOAD:
                            LOADDOWN down = Packet.FromBytes<LOADDOWN>(body);
                            down.nResult = _byIndex.TryGetValue(down.nFileIdx, out file) ? file.Down : 1;
                            Packet.Write(stream, type, Packet.ToBytes(down));
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNINFO:
                            DOWNINFO info = Packet.FromBytes<DOWNINFO>(body);
                            DS_LIST ds = new DS_LIST { szFileName = new byte[0] };
                            if (_byIndex.TryGetValue(info.nFileIdx, out file))
                            {
                                ds.nFileNo = file.Number;
                                ds.szFileName = Encoding.UTF8.GetBytes(file.ServerName);
                            }
                            Packet.Write(stream, type, Packet.ToBytes(ds));
                            break;
                        default:
                            // USER_PTR_UPDATE is a keep-alive ping: no reply
                            Interlocked.Increment(ref _pings);
                            break;
                    }
                }
            }
            finally
            {
                lock (_logins)
                {
                    if (loggedIn != null && _logins.TryGetValue(loggedIn, out TcpClient holder) && holder == client)
                    {
                        _logins.Remove(loggedIn);
                    }
                }
            }
        }

        LOGIN_RESULT Login(TcpClient client, INFOAUTH auth, ref string loggedIn)
        {
            string id = Utils.ByteToString(auth.pUserID);
            string pw = Utils.ByteToString(auth.pUserPW);
            if (!_users.TryGetValue(id, out User user))
            {
                return LOGIN_RESULT.LOGIN_RESULT_FAIL_ID;
            }
            if (user.Password != pw)
            {
                return LOGIN_RESULT.LOGIN_RESULT_FAIL_PW;
            }
            if (!user.Active)
            {
                return LOGIN_RESULT.LOGIN_RESULT_FAIL_STOP;
            }
            TcpClient other;
            lock (_logins)
            {
                if (!_logins.TryGetValue(id, out other) || other == client || !IsAlive(other))
                {
                    other = null;
                }
                else if (auth.nProcess != 1)
                {
                    return LOGIN_RESULT.LOGIN_RESULT_FAIL_DUPC;
                }
                if (loggedIn != null && loggedIn != id && _logins.TryGetValue(loggedIn, out TcpClient mine) && mine == client)
                {
                    _logins.Remove(loggedIn);
                }
                _logins[id] = client;
                loggedIn = id;
            }
            if (other != null)
            {
                Drop(other);
            }
            return LOGIN_RESULT.LOGIN_RESULT_AUTH;
        }

        string DownList(string request)
        {
            string[] parts = request.Split("#<");
            if (parts.Length < 3 || !ulong.TryParse(parts[1], out ulong idx) || !ulong.TryParse(parts[2], out ulong idx_))
            {
                return "";
            }
            string free = parts.Length > 3 ? parts[3] : "0";
            Product p = _products.FirstOrDefault(x => x.Idx == idx && x.Idx_ == idx_);
            if (p == null)
            {
                return "";
            }
            string folder = p.Folder ? p.FolderName : "";
            IEnumerable<string> items = p.Files.Select(f =>
                $"{p.Type}#<{p.Idx}#<{p.Idx_}#<{f.BoardFileIndex}#<{f.Size}#<{f.Name}#<{folder}#<{free}");
            return string.Join("#>", items) + "#<" + (p.Folder ? "folder" : "file");
        }
    }
}
