/*
 * Holds a device's storage usage by category as plain get/set byte counts and renders them as a
 * text report. Callers fill the properties, then ToString groups several categories and derives an
 * "Other" figure and the used data space. It formats each byte count through
 * NativeMethods.getFileSizeVersion2. Nothing is checked or computed on assignment, so unset
 * categories stay zero and add nothing to the sums.
 */
using ITMDWrapper;

namespace ITMDWrapper
{
    public class WASMobileDeviceDiskUsageByCategory
    {
        #region Disk category
        /// <summary>
        /// These are the backing fields for the properties below, and each defaults to zero.
        /// Nothing in this class keeps them consistent with one another, for example categories
        /// summing to no more than capacity.
        /// </summary>
        long _CameraUsage;
        long _PhotosUsage;
        long _NotesUsage;
        long _CalendarUsage;
        long _VoiceMailUsage;
        long _MediaCacheUsage;
        long _WebAppCacheUsage;
        long _TotalAppDocumentsUsage;
        long _TotalAppExeUsage;
        long _BooksUsage;
        long _TotalDiskCapacity;
        long _TotalSystemCapacity;
        long _TotalSystemAvailable;
        long _TotalDataCapacity;
        long _TotalDataAvailable;
        long _AmountDataReserved;
        long _AmountDataAvailable;
        long _MediaLibraryUsage;
        long _MediaLibraryStreamingCacheUsage;
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public WASMobileDeviceDiskUsageByCategory()
        {
        }
        public long CameraUsage
        {
            get { return _CameraUsage; }
            set { _CameraUsage = value; }
        }
        public long PhotosUsage
        {
            get { return _PhotosUsage; }
            set { _PhotosUsage = value; }
        }
        public long NotesUsage
        {
            get { return _NotesUsage; }
            set { _NotesUsage = value; }
        }
        public long CalendarUsage
        {
            get { return _CalendarUsage; }
            set { _CalendarUsage = value; }
        }
        public long VoiceMailUsage
        {
            get { return _VoiceMailUsage; }
            set { _VoiceMailUsage = value; }
        }
        public long MediaCacheUsage
        {
            get { return _MediaCacheUsage; }
            set { _MediaCacheUsage = value; }
        }
        public long WebAppCacheUsage
        {
            get { return _WebAppCacheUsage; }
            set { _WebAppCacheUsage = value; }
        }
        public long TotalAppDocumentsUsage
        {
            get { return _TotalAppDocumentsUsage; }
            set { _TotalAppDocumentsUsage = value; }
        }
        public long TotalAppExeUsage
        {
            get { return _TotalAppExeUsage; }
            set { _TotalAppExeUsage = value; }
        }
        public long BooksUsage
        {
            get { return _BooksUsage; }
            set { _BooksUsage = value; }
        }
        public long TotalDiskCapacity
        {
            get { return _TotalDiskCapacity; }
            set { _TotalDiskCapacity = value; }
        }
        public long TotalSystemCapacity
        {
            get { return _TotalSystemCapacity; }
            set { _TotalSystemCapacity = value; }
        }
        public long TotalSystemAvailable
        {
            get { return _TotalSystemAvailable; }
            set { _TotalSystemAvailable = value; }
        }
        public long TotalDataCapacity
        {
            get { return _TotalDataCapacity; }
            set { _TotalDataCapacity = value; }
        }
        public long TotalDataAvailable
        {
            get { return _TotalDataAvailable; }
            set { _TotalDataAvailable = value; }
        }
        public long AmountDataReserved
        {
            get { return _AmountDataReserved; }
            set { _AmountDataReserved = value; }
        }
        public long AmountDataAvailable
        {
            get { return _AmountDataAvailable; }
            set { _AmountDataAvailable = value; }
        }
        public long MediaLibraryUsage
        {
            get { return _MediaLibraryUsage; }
            set { _MediaLibraryUsage = value; }
        }
        public long MediaLibraryStreamingCacheUsage
        {
            get { return _MediaLibraryStreamingCacheUsage; }
            set { _MediaLibraryStreamingCacheUsage = value; }
        }

        public override string ToString()
        {
            string strOut = "";

            // Each label is padded to a fixed width so the values line up, and each line ends with
            // a carriage return and line feed.
            strOut = strOut + "Camera Usage               : " + NativeMethods.getFileSizeVersion2(CameraUsage) + "\r\n";
            strOut = strOut + "Photo Usage                : " + NativeMethods.getFileSizeVersion2(PhotosUsage) + "\r\n";
            // Documents & Data is the sum of app documents, voicemail, notes, calendar, media
            // cache and web app cache, so those six get no lines of their own. Example: 100, 10,
            // 5, 5, 30 and 50 bytes report as 200 bytes before formatting.
            strOut = strOut + "Documents & Data           : " + NativeMethods.getFileSizeVersion2(TotalAppDocumentsUsage
                                                                                + VoiceMailUsage + NotesUsage + CalendarUsage + MediaCacheUsage + WebAppCacheUsage) + "\r\n";
            strOut = strOut + "Apps                       : " + NativeMethods.getFileSizeVersion2(TotalAppExeUsage) + "\r\n";
            strOut = strOut + "Media Library Usage        : " + NativeMethods.getFileSizeVersion2(MediaLibraryUsage) + "\r\n";
            strOut = strOut + "Media Library Stream Usage : " + NativeMethods.getFileSizeVersion2(MediaLibraryStreamingCacheUsage) + "\r\n";
            strOut = strOut + "Books Usage                : " + NativeMethods.getFileSizeVersion2(BooksUsage) + "\r\n";

            // Other is what remains of the used data space (capacity minus available) after every
            // category is subtracted, including camera, photos and voicemail. Example: capacity
            // 1000, available 400 and categories totalling 450 give 150. If the categories exceed
            // the used space, the result is negative and is passed on as is.
            strOut = strOut + "Other : " + NativeMethods.getFileSizeVersion2(TotalDataCapacity - TotalDataAvailable
                                        - BooksUsage - MediaLibraryStreamingCacheUsage - MediaLibraryUsage - TotalAppExeUsage 
                                        - TotalAppDocumentsUsage - WebAppCacheUsage - MediaCacheUsage - CalendarUsage 
                                        - NotesUsage - PhotosUsage - CameraUsage - VoiceMailUsage) + "\r\n";
            // A blank line separates the category breakdown from the partition totals.
            strOut = strOut + "\r\n";

            // The totals cover only the data partition; the disk, system and reserved values never
            // appear in this report.
            strOut = strOut + "TotalDataCapacity          : " + NativeMethods.getFileSizeVersion2(TotalDataCapacity) + "\r\n";

            strOut = strOut + "TotalDataAvailable         : " + NativeMethods.getFileSizeVersion2(TotalDataAvailable) + "\r\n";

            // Used space is capacity minus available, the same figure the Other line starts from.
            strOut = strOut + "TotalData Used             : " + NativeMethods.getFileSizeVersion2(TotalDataCapacity - TotalDataAvailable) + "\r\n";

            // The extra line break leaves the report ending in a blank line.
            return strOut + "\r\n";
        }
        #endregion
    }
}
