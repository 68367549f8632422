/*
 * Result codes for opening a book, and a delegate that opens a book from its cebx and cvx paths.
 */
namespace DorriRo
{
    public delegate BookOpenReturn OpenBookOperator(string cebxFullPath, string cvxFullPath);

    public enum BookOpenReturn
    {
            Successful = 0,
            CebxUnexisted = 1,
            LicenseUnexisted = 2,
            Expired = 3,
            KitError = 4,
            UnKnown = 5,
    }
}
