/*
 * Where a book came from, stored as an int: local, bought or borrowed.
 */
namespace DorriRo.Database.Models
{
    public enum SourceType : int
    {
        Local = 0,
        Buy = 1,
        Borrow = 2
    }
}
