/*
 * Describes one file to copy. It keeps the source path and destination directory, derives the bare
 * file name from the source path, and exposes that name and the source-location code as read-only
 * properties.
 */
using System;

namespace ITMDWrapper
{
    public enum EDirectoryFileTypes
    {
        AllFiles
    }

    public class SDeviceInfo
    {
        public string deviceName = null;
        public ulong DiskSize = 0;
        public ulong FreeDiskSpace = 0;
    }

    [Serializable]
    public class FileCopyInfo
    {
        private string _fileName;
        public string FullSourcePath;
        public string DestinationDirectory;
        private int _sourceLocation;

        public FileCopyInfo(string source, string destinationDirectory, int SourceLocation)
        {
            _sourceLocation = SourceLocation;
            FullSourcePath = source;
            DestinationDirectory = destinationDirectory;
            // Location 0 splits on the backslash and location 1 on the forward slash. Other codes
            // use the backslash split and skip the trim below. Example: location 1 with
            // "a/b/c.txt" finds index 3 and gives "c.txt".
            int nIndexOfLastSlash = source.LastIndexOf("\\");
            if (_sourceLocation == 1)      //_macAFCApplication
                nIndexOfLastSlash = source.LastIndexOf("/");
            //get filename
            if (nIndexOfLastSlash >= 0 && nIndexOfLastSlash < source.Length)
            {
                // The substring starts at the separator itself. If no separator is found, the file
                // name stays null and the destination is left unchanged.
                string fileName = source.Substring(nIndexOfLastSlash, source.Length - nIndexOfLastSlash);
                _fileName = fileName;
                if (_sourceLocation == 0)
                    _fileName = fileName.Trim('\\');
                else if (_sourceLocation == 1)
                    _fileName = fileName.Trim('/');

                // Every occurrence of the file name in the destination directory is removed, not
                // only a trailing one.
                DestinationDirectory = DestinationDirectory.Replace(_fileName, "");
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public int Source
        {
            get 
            {
                return _sourceLocation;
            }
        }
    }
}
