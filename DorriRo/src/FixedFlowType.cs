/*
 * Fixed or flowing layout, stored as an int with the same values as ReadingMode.
 */
namespace DorriRo
{
    public enum FixedFlowType : int
    {
        Fixed = 0,
        Flow = 1
    }
}
