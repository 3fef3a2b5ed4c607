// STAND-IN for the camera vendor's network SDK (its native library and the cameras behind it),
// which cannot be had here. Written from this program's calls only: the cameras are the lines of
// cameras.txt beside the program, read at each login, and no network traffic is made. Each call
// writes one line to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PreviewDemo
{
    public class CHCNetSDK
    {
        public const uint NET_DVR_GET_COMPRESSCFG_V30 = 1;
        public const uint NET_DVR_SET_COMPRESSCFG_V30 = 2;

        public enum VIDEOQULITY { FIXED }
        public enum STREAMTYPE { MAIN_STREAM }
        public enum CONNECT_STREAM_TYPE { TCP }

        public struct NET_DVR_USER_LOGIN_INFO
        {
            public byte[] sDeviceAddress;
            public ushort wPort;
            public byte[] sUserName;
            public byte[] sPassword;
        }

        public struct NET_DVR_DEVICEINFO_V40 { }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_COMPRESSION_INFO_V30
        {
            public byte byResolution;
            public uint dwVideoBitrate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_COMPRESSIONCFG_V30
        {
            public NET_DVR_COMPRESSION_INFO_V30 struNormHighRecordPara;
        }

        public struct NET_DVR_PREVIEWINFO
        {
            public int lChannel;
            public uint dwStreamType;
            public uint dwLinkMode;
            public IntPtr hPlayWnd;
            public bool bBlocked;
            public uint dwDisplayBufNum;
            public byte byProtoType;
            public byte byPreviewMode;
        }

        public delegate void REALDATACALLBACK(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);

        private class Camera
        {
            public byte Resolution;
            public string[] Supported;
        }

        private static readonly object Sync = new object();
        // Keyed by "address:port"; a camera keeps the resolution written to it for the whole run.
        private static readonly Dictionary<string, Camera> Cameras = new Dictionary<string, Camera>();
        private static readonly Dictionary<int, string> Logins = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> Previews = new Dictionary<int, string>();
        private static int nextUserID, nextRealHandle;
        [ThreadStatic] private static uint lastError;

        private static T Answer<T>(string call, string camera, T result)
        {
            Console.WriteLine(call + " " + camera + " -> " + result);
            return result;
        }

        private static string Text(byte[] field)
        {
            return Encoding.Default.GetString(field).Split('\0')[0];
        }

        /// <summary>
        /// This does nothing but log and return true, and no call here checks that it ran, whereas
        /// the real SDK expects initialization before login.
        /// </summary>
        public static bool NET_DVR_Init()
        {
            return Answer("NET_DVR_Init", "", true);
        }

        public static uint NET_DVR_GetLastError()
        {
            return Answer("NET_DVR_GetLastError", "", lastError);
        }

        /// <summary>
        /// lpDeviceInfo is left untouched here, whereas the real login fills it with the device's
        /// details.
        /// </summary>
        public static int NET_DVR_Login_V40(ref NET_DVR_USER_LOGIN_INFO pLoginInfo, ref NET_DVR_DEVICEINFO_V40 lpDeviceInfo)
        {
            string address = Text(pLoginInfo.sDeviceAddress) + ":" + pLoginInfo.wPort;
            lock (Sync)
            {
                // Line: address port user password current-resolution supported-resolutions(a,b,...)
                foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cameras.txt")))
                {
                    string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length < 6 || fields[0] + ":" + fields[1] != address)
                    {
                        continue;
                    }
                    if (fields[2] != Text(pLoginInfo.sUserName) || fields[3] != Text(pLoginInfo.sPassword))
                    {
                        lastError = 1;
                        return Answer("NET_DVR_Login_V40", address, -1);
                    }
                    Camera camera = new Camera { Resolution = byte.Parse(fields[4]), Supported = fields[5].Split(',') };
                    if (Cameras.ContainsKey(address))
                    {
                        camera.Resolution = Cameras[address].Resolution;
                    }
                    Cameras[address] = camera;
                    Logins[nextUserID] = address;
                    return Answer("NET_DVR_Login_V40", address, nextUserID++);
                }
                lastError = 7;
                return Answer("NET_DVR_Login_V40", address, -1);
            }
        }

        public static bool NET_DVR_GetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpOutBuffer, uint dwOutBufferSize, ref uint lpBytesReturned)
        {
            lock (Sync)
            {
                string address;
                if (dwCommand != NET_DVR_GET_COMPRESSCFG_V30 || !Logins.TryGetValue(lUserID, out address))
                {
                    return Answer("NET_DVR_GetDVRConfig", "user " + lUserID, false);
                }
                NET_DVR_COMPRESSIONCFG_V30 config = new NET_DVR_COMPRESSIONCFG_V30();
                config.struNormHighRecordPara.byResolution = Cameras[address].Resolution;
                Marshal.StructureToPtr(config, lpOutBuffer, false);
                lpBytesReturned = (uint)Marshal.SizeOf(config);
                return Answer("NET_DVR_GetDVRConfig", address + " resolution " + config.struNormHighRecordPara.byResolution, true);
            }
        }

        public static bool NET_DVR_SetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpInBuffer, uint dwInBufferSize)
        {
            lock (Sync)
            {
                string address;
                if (dwCommand != NET_DVR_SET_COMPRESSCFG_V30 || !Logins.TryGetValue(lUserID, out address))
                {
                    return Answer("NET_DVR_SetDVRConfig", "user " + lUserID, false);
                }
                NET_DVR_COMPRESSIONCFG_V30 config = (NET_DVR_COMPRESSIONCFG_V30)Marshal.PtrToStructure(lpInBuffer, typeof(NET_DVR_COMPRESSIONCFG_V30));
                byte resolution = config.struNormHighRecordPara.byResolution;
                if (Array.IndexOf(Cameras[address].Supported, resolution.ToString()) < 0)
                {
                    lastError = 11;
                    return Answer("NET_DVR_SetDVRConfig", address + " resolution " + resolution, false);
                }
                Cameras[address].Resolution = resolution;
                return Answer("NET_DVR_SetDVRConfig", address + " resolution " + resolution, true);
            }
        }

        /// <summary>
        /// Nothing is drawn into hPlayWnd and the callback is never called; only a handle is handed
        /// out. The real call starts a live stream rendered in that window.
        /// </summary>
        public static int NET_DVR_RealPlay_V40(int iUserID, ref NET_DVR_PREVIEWINFO lpPreviewInfo, REALDATACALLBACK fRealDataCallBack_V30, IntPtr pUser)
        {
            lock (Sync)
            {
                string address;
                if (!Logins.TryGetValue(iUserID, out address))
                {
                    return Answer("NET_DVR_RealPlay_V40", "user " + iUserID, -1);
                }
                Previews[nextRealHandle] = address;
                return Answer("NET_DVR_RealPlay_V40", address + " channel " + lpPreviewInfo.lChannel, nextRealHandle++);
            }
        }

        public static bool NET_DVR_StopRealPlay(int iRealHandle)
        {
            lock (Sync)
            {
                string address;
                Previews.TryGetValue(iRealHandle, out address);
                return Answer("NET_DVR_StopRealPlay", address, Previews.Remove(iRealHandle));
            }
        }

        public static bool NET_DVR_Logout(int iUserID)
        {
            lock (Sync)
            {
                string address;
                Logins.TryGetValue(iUserID, out address);
                return Answer("NET_DVR_Logout", address, Logins.Remove(iUserID));
            }
        }
    }
}
