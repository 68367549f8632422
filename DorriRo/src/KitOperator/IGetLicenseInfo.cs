/*
 * Reads a cvx licence's UID, assignor name and asset info, each through an out parameter, with an
 * int status returned instead of a bool.
 */
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace DorriRo.KitOperator
{
    public interface IGetLicenseInfo
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int GetLicenseUID(string cvxFullPath, out string UID);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int GetAssignorName(string cvxFullPath, out string AssignorName);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int GetAssetInfo(string cvxFullPath, out AssetInfo assetInfo);
    }
}
