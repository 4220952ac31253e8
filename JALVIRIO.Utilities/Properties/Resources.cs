// The prompt's art (button pictures and message icons) is missing: each resource here is a blank
// placeholder of the right type, made in code.
using System.Drawing;

namespace JALVIRIO.Utilities.Properties
{
    internal static class Resources
    {
        internal static Bitmap Abort1 { get { return blank(); } }
        internal static Bitmap OK1 { get { return blank(); } }
        internal static Bitmap Cancel1 { get { return blank(); } }
        internal static Bitmap No1 { get { return blank(); } }
        internal static Icon Retry { get { return Icon.FromHandle(blank().GetHicon()); } }
        internal static Icon Ignore { get { return Icon.FromHandle(blank().GetHicon()); } }
        internal static Bitmap Error { get { return blank(); } }
        internal static Bitmap Warning { get { return blank(); } }
        internal static Bitmap Help { get { return blank(); } }
        internal static Bitmap Information { get { return blank(); } }

        private static Bitmap blank()
        {
            return new Bitmap(32, 32);
        }
    }
}
