namespace EMVideoMonitor
{
    /// <summary>
    /// 单个摄像头的参数：地址、端口、用户名、密码、分辨率
    /// </summary>
    public class CameraInfoParameterV2
    {
        public string IP;
        public ushort Port;
        public string UserName;
        public string Password;
        // One of the keys of EMVideoPlayCtrl's ResolutionDict, e.g. "1920*1080P".
        public string Resolution;
    }
}
