using System;
using System.Collections.Generic;
using System.Net.Http;

namespace MelnoDor
{
    // 사이트의 app_setting 에서 세션 서버 목록을 받아 접속을 유지한다
    public class Works
    {
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly ViewController _viewController;

        public Works(ViewController viewController)
        {
            _viewController = viewController;
        }

        // 연결되어 있으면 true
        public bool Init(ref List<string> serverList)
        {
            if (ViewController._netWork._connected)
            {
                return true;
            }

            try
            {
                string answer = _http.GetStringAsync(_viewController._getServerInfo).Result;
                serverList = new List<string>(answer.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            }
            catch (Exception ex)
            {
                _viewController.LogInfo("app_setting : " + ex.Message);
                return false;
            }

            ViewController._netWork._serverList = serverList;
            return ViewController._netWork.NetWorkConnect();
        }
    }
}
