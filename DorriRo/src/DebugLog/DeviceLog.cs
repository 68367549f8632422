/*
 * Forwards log lines to the ILog implementation that the platform registers with
 * DependencyService. The lookup runs once, when DeviceLog is first used. Without a registered
 * implementation, Log does nothing.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DorriRo.DebugLog
{
    public interface ILog
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        void LogInfo (string strName, string strInfo);
    }

    public class DeviceLog
    {
        static ILog iDeviceLog = DependencyService.Get<ILog> ();

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void Log (string strName, string strInfo)
        {
            if (iDeviceLog != null)
            {
                iDeviceLog.LogInfo (strName, strInfo);
            }

        }
    }
}
