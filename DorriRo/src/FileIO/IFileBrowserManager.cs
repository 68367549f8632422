/*
 * Platform hook that opens the device's file browser.
 */
using System.Runtime.CompilerServices;

namespace DorriRo.FileIO
{
    public interface IFileBrowserManager
    {
        [MethodImpl (MethodImplOptions.NoInlining)]
        void StartFileBrowser ();
    }
}
