using StructureMap;

namespace PriroRio.Common
{
    public enum SerialNumberUpdateStatus
    {
        Success = 0,
        TimedOut = 1,
        Failed = 2,
        Checking = 3,
    }

    public enum SerialNumberReturnCode
    {
        Success = 0,                    // everything worked
        RequestInactive = 1073745921,   // request inactive
        RequestActive = 1073745922,     // request still in progress
        KeyNotFound = 1073750017,       // 'NIFD_KEY_NOT_FOUND'
    }

    public enum SerialNumberSSPStatus
    {
        Active = 0,     // SSP is currently active for this serial number
        NotActive = 1,  // SSP is not currently active for this serial number
        Expired = 2,    // SSP has expired for this serial number
        NotFound = 3    // No SSP is known for this serial number
    }

    public enum RemoteAdminModes
    {
        Enabled = 0,
        Disabled = 1,
        ServerDown = 2,
    }

    public enum SiteAdminModes
    {
        Enabled = 0,
        Disabled = 1,
        AskServer = 2,
    }

    [PluginFamily("Default")]
    public interface IUpdateServiceAccessMode
    {
        bool IsEnabled();
    }
}
