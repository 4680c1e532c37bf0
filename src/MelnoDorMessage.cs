using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MelnoDor
{
    // 세션 서버와 주고받는 메시지 종류
    public enum MESSAGE_TYPE
    {
        CHK_AUTH = 1,
        LOAD_DOWNLIST,
        LOAD_DOWNPRE,
        LOAD_DOWNLOAD,
        LOAD_DOWNINFO,
        USER_PTR_UPDATE
    }

    public enum LOGIN_RESULT
    {
        LOGIN_RESULT_AUTH = 1,
        LOGIN_RESULT_FAIL_DUPC,
        LOGIN_RESULT_FAIL_ID,
        LOGIN_RESULT_FAIL_PW,
        LOGIN_RESULT_FAIL_STOP,
        LOGIN_RESULT_SERVERSTOP,
        LOGIN_RESULT_FAIL
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct INFOAUTH
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] pUserID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] pUserPW;
        public int nUID;
        public int nLoginMode;
        public int nProcess;    // 1 => 이전 연결을 끊고 접속
        public int nResult;     // LOGIN_RESULT
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LOADPREDOWN
    {
        public uint nFileType;
        public ulong nPurchaseIndex;
        public ulong nBoardIndex;
        public ulong nFileIdx;
        public int nFree;
        public ulong nFileRealSize;
        public int nResult;
        public ulong nFileNo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LOADDOWN
    {
        public uint nFileType;
        public ulong nPurchaseIndex;
        public ulong nBoardIndex;
        public ulong nFileIdx;
        public int nFree;
        public ulong nDownSpeed;
        public ulong nDownStartPoint;
        public int nResult;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public byte[] pServerInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DOWNINFO
    {
        public ulong nFileIdx;
        public int nServiceId;
        public ulong nUID;
        public ulong nDownSpeed;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DS_LIST
    {
        public ulong nFileNo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] szFileName;   // 파일 서버의 파일명 <hash>_<name>
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FILE_SERVER_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] szFilePath;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HEADER
    {
        public int nType;       // MESSAGE_TYPE
        public int nLength;     // 본문 길이
    }

    // 패킷: HEADER, 본문(구조체 또는 바이트열), TAIL
    public static class Packet
    {
        public static byte[] ToBytes<T>(T msg) where T : struct
        {
            object boxed = msg;
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                MarshalAsAttribute attr = field.GetCustomAttribute<MarshalAsAttribute>();
                if (attr != null && attr.Value == UnmanagedType.ByValArray)
                {
                    byte[] value = (byte[])field.GetValue(boxed) ?? new byte[0];
                    byte[] padded = new byte[attr.SizeConst];
                    Buffer.BlockCopy(value, 0, padded, 0, Math.Min(value.Length, padded.Length));
                    field.SetValue(boxed, padded);
                }
            }

            byte[] buf = new byte[Marshal.SizeOf<T>()];
            IntPtr ptr = Marshal.AllocHGlobal(buf.Length);
            try
            {
                Marshal.StructureToPtr(boxed, ptr, false);
                Marshal.Copy(ptr, buf, 0, buf.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return buf;
        }

        public static T FromBytes<T>(byte[] body) where T : struct
        {
            byte[] buf = new byte[Marshal.SizeOf<T>()];
            Buffer.BlockCopy(body, 0, buf, 0, Math.Min(body.Length, buf.Length));
            GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static void Write(Stream stream, MESSAGE_TYPE type, byte[] body)
        {
            byte[] header = ToBytes(new HEADER { nType = (int)type, nLength = body.Length });
            byte[] tail = ToBytes(new TAIL());
            byte[] packet = new byte[header.Length + body.Length + tail.Length];
            Buffer.BlockCopy(header, 0, packet, 0, header.Length);
            Buffer.BlockCopy(body, 0, packet, header.Length, body.Length);
            Buffer.BlockCopy(tail, 0, packet, header.Length + body.Length, tail.Length);
            lock (stream)
            {
                stream.Write(packet, 0, packet.Length);
            }
        }

        // 연결이 끊기면 false
        public static bool Read(Stream stream, out MESSAGE_TYPE type, out byte[] body)
        {
            type = 0;
            body = null;
            byte[] header = new byte[Marshal.SizeOf<HEADER>()];
            if (!ReadFull(stream, header))
            {
                return false;
            }
            HEADER h = FromBytes<HEADER>(header);
            type = (MESSAGE_TYPE)h.nType;
            body = new byte[h.nLength];
            return ReadFull(stream, body) && ReadFull(stream, new byte[Marshal.SizeOf<TAIL>()]);
        }

        static bool ReadFull(Stream stream, byte[] buf)
        {
            int read = 0;
            while (read < buf.Length)
            {
                int n = stream.Read(buf, read, buf.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }
    }
}
