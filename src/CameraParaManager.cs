/*
 * Holds the camera parameter list that XMLReadAndWrite loads and saves, at a file path fixed
 * beside the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EMVideoMonitor
{
    /// <summary>
    /// 摄像头参数配置，通过XMLReadAndWrite存于程序目录下的Config文件夹
    /// </summary>
    public class CameraParaManager
    {
        public static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "CameraParameters.xml");

        /// <summary>
        /// An entry's position in this list is the camera id that the settings dialog indexes with.
        /// </summary>
        public List<CameraInfoParameterV2> CameraInfoParameterV2List = new List<CameraInfoParameterV2>();
    }
}
