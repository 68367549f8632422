/*
 * Exposes one parameterless void call that starts the Wi-Fi file transmitter.
 */
namespace DorriRo.FileIO
{
    public interface IFileWifiTransmitter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void StartFileWifiTransmitter();
    }
}
