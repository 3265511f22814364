using ITMDWrapper;

namespace ITMDWrapper
{
    public class WASCoreFoundation
    {
        /// <summary>
        /// Handle to the CoreFoundation library
        /// </summary>
        public static unsafe HINSTANCE__* coreFoundationHandle;

        /// <summary>
        /// kCFBoolean_TRUE constant
        /// </summary>
        public static unsafe __CFBoolean* kCFBooleanTrue;

        /// <summary>
        /// kCFBoolean_FALSE constant
        /// </summary>
        public static unsafe __CFBoolean* kCFBooleanFalse;

        /// <summary>
        /// CoreFoundation library full path.
        /// </summary>
        private string _dllPathCoreFoundation;

        /// <summary>
        /// Gets the CoreFoundation library directory path.
        /// </summary>
        public string GetCoreFoundationDirectoryPath()
        {
            // An unset path gives an empty string instead of calling GetDirectoryName on null or
            // empty input.
            if (string.IsNullOrEmpty(_dllPathCoreFoundation))
                return "";

            // For example, a path of C:\lib\CoreFoundation.dll gives C:\lib.
            return System.IO.Path.GetDirectoryName(_dllPathCoreFoundation);
        }
    }
}
