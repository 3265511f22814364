using System;
using System.Linq.Expressions;
using ITMDWrapper;
using System.IO;
using System.Drawing;

namespace ITMDWrapper
{
    /// <summary>
    /// AppDetail class.
    /// </summary>
    public class AppDetail : IComparable<AppDetail>
    {
        /// <summary>
        /// The bundle ID.
        /// </summary>
        public string bundleId;

        /// <summary>
        /// The bundle display name.
        /// </summary>
        public string bundleDisplayName;

        /// <summary>
        /// The bundle icon.
        /// </summary>
        public Bitmap bundleIcon;

        /// <summary>
        /// The bundle version.
        /// </summary>
        public string bundleVersion;

        /// <summary>
        /// The bundle info string.
        /// </summary>
        public string bundleInfoString;

        /// <summary>
        /// The bundle icon index.
        /// </summary>
        public int bundleIconIndex;

        /// <summary>
        /// Disk usage dynamic.
        /// </summary>
        public int diskUsageDynamic;

        /// <summary>
        /// Disk usage static.
        /// </summary>
        public int diskUsageStatic;

        /// <summary>
        /// File sharing state.
        /// </summary>
        public bool fileSharingEnabled;

        /// <summary>
        /// Orders apps by display name, so sorting a list of AppDetail puts them in name order.
        /// Apps with equal names compare as 0, so their relative order is not fixed.
        /// </summary>
        public virtual int CompareTo(AppDetail other)
        {
            // A null display name sorts before any non-null name. The comparison is
            // culture-sensitive. The other AppDetail must not be null, because its field is read
            // directly.
            return String.Compare(bundleDisplayName, other.bundleDisplayName);
        }
    }

    internal class DeviceMessaging
    {
        public unsafe static bool ReceiveRawFromService(int service, sbyte* data, uint length, uint* bytes)
        {
            return false;
        }
    }
}
