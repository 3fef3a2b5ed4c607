/*
 * Primary-screen origin and size. They are read once, when the class is first used, so later
 * display changes are not picked up.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EMVideoMonitor
{
    /// <summary>
    /// 主屏幕的位置和大小，监控窗口铺满主屏幕
    /// </summary>
    public static class General
    {
        public static Point pointFLocation = Screen.PrimaryScreen.Bounds.Location;
        public static int Width = Screen.PrimaryScreen.Bounds.Width;
        public static int Height = Screen.PrimaryScreen.Bounds.Height;
    }
}
