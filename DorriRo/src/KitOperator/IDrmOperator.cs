/*
 * Handles a book's licence files. It reads a cfx ticket into a source type, book and licence URLs,
 * a request and a meta ID. It also saves a cvx licence and builds the request and URL used to
 * renew or return a book. ParseCFX returns a Task yet sets out parameters, and the language
 * forbids out parameters in async methods. So its outputs are assigned when the call returns,
 * before the Task finishes.
 */
using DorriRo.Database.Models;

namespace DorriRo.KitOperator
{
    public interface IDrmOperator
    {
        /// <summary>
        /// Every result comes back through out parameters, next to a bool return.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool AnalyzeCfx(string cfxFullPath, out SourceType sourceType, out string cebxUrl, out string cvxUrl, out string cvxResquest, out string metaID);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool SaveLicense(string cvxFullPath, string cvxRel);

        /// <summary>
        /// Renewing and returning hand back a request and URL through out parameters rather than a
        /// reply. A return's reply text is then given to ValidateReturnBook.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool RenewBook(string cvxFullPath, out string request, out string url);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool ReturnBook(string cvxFullPath, out string request, out string url);

        /// <summary>
        /// Takes the reply as a string and reports failure text through the error out parameter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool ValidateReturnBook(string response, out string error);

        /// <summary>
        /// Reads a cfx ticket's identifier, cvx address and the book and licence file paths.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.Threading.Tasks.Task ParseCFX(string cfxFullPath, out string identifier, out string cvxUrl, out string cebxFullPath, out string cvxFullPath);
    }
}
