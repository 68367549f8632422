/*
 * Interface a platform implements to report the device ID, system information, screen resolution,
 * and the app's name and version, each as a string.
 */
using System.Runtime.CompilerServices;

namespace DorriRo.DeviceInfo
{
    public interface IDeviceInfo
    {
        [MethodImpl (MethodImplOptions.NoInlining)]
        string GetDeviceID ();

        [MethodImpl (MethodImplOptions.NoInlining)]
        string GetSystemInfo ();

        [MethodImpl (MethodImplOptions.NoInlining)]
        string GetResolution ();

        [MethodImpl (MethodImplOptions.NoInlining)]
        string GetAppNameAndVersion ();
    }
}
