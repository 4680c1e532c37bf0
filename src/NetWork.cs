using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace MelnoDor
{
    // 세션 서버와의 TCP 연결: 보내기와 받는 스레드
    public class NetWork
    {
        readonly ViewController _viewController;
        NetworkStream _stream;

        public bool _connected;
        public List<string> _serverList = new List<string>();

        public NetWork(ViewController viewController)
        {
            _viewController = viewController;
        }

        // 서버 목록("host:port")에서 처음 연결되는 서버에 접속
        public bool NetWorkConnect()
        {
            foreach (string server in _serverList)
            {
                try
                {
                    string[] hostPort = server.Split(':');
                    TcpClient client = new TcpClient();
                    client.Connect(hostPort[0], Convert.ToInt32(hostPort[1]));
                    _stream = client.GetStream();
                    _connected = true;
                    new Thread(ReceiveProc) { IsBackground = true }.Start(_stream);
                    return true;
                }
                catch (Exception ex)
                {
                    _viewController.LogInfo("NetWorkConnect " + server + " : " + ex.Message);
                }
            }
            return false;
        }

        public void SendData<T>(MESSAGE_TYPE type, T msg) where T : struct
        {
            Send(type, Packet.ToBytes(msg));
        }

        public void SendDatapData(MESSAGE_TYPE type, byte[] buf)
        {
            Send(type, buf);
        }

        public void SendDataPing(MESSAGE_TYPE type)
        {
            Send(type, new byte[0]);
        }

        void Send(MESSAGE_TYPE type, byte[] body)
        {
            try
            {
                Packet.Write(_stream, type, body);
            }
            catch (Exception ex)
            {
                // 끊긴 연결은 받는 스레드가 알린다
                _viewController.LogInfo("Send " + type + " : " + ex.Message);
            }
        }

        void ReceiveProc(object state)
        {
            NetworkStream stream = (NetworkStream)state;
            try
            {
                while (Packet.Read(stream, out MESSAGE_TYPE type, out byte[] body))
                {
                    switch (type)
                    {
                        case MESSAGE_TYPE.CHK_AUTH:
                            _viewController.OnResult_Login(Packet.FromBytes<INFOAUTH>(body));
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNLIST:
                            _viewController.OnResult_Item_Add(body);
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNPRE:
                            _viewController.OnResult_DownLoadPre(Packet.FromBytes<LOADPREDOWN>(body));
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNLOAD:
                            _viewController.OnResult_DownLoad(Packet.FromBytes<LOADDOWN>(body));
                            break;
                        case MESSAGE_TYPE.LOAD_DOWNINFO:
                            _viewController.OnResult_DownInfo(Packet.FromBytes<DS_LIST>(body));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _viewController.LogInfo("Receive : " + ex.Message);
            }

            // 서버와의 연결이 종료됨
            _connected = false;
            _viewController._callMode = 15;
            _viewController.AlramMessage();
        }
    }
}
