/*
 * Holds plain data for device connections: a pairing-result enum, connection event arguments that
 * start with pairing unknown and services not started, and the source, start offset and length for
 * a content-reading thread.
 */
using ITMDWrapper;

namespace ITMDWrapper
{
    public enum DevicePairingStatus
    {
        DevicePairingUnknown,
        DevicePaired,
        DevicePairingFailed,
        DevicePairingValidationFailed
    }

    public class DeviceConnectedEventArgs
    {
        public DevicePairingStatus PairingStatus;
        public bool ServicesStarted;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceConnectedEventArgs()
        {
            ServicesStarted = false;
            PairingStatus = DevicePairingStatus.DevicePairingUnknown; 
        }
    }

    public class ReadContentThreadArgs
    {
        public string source;
        public uint startPosition;
        public uint length;
    }
}
