/*
 * Reading modes. FixedLayout and ReflowMode are aliases that share the values of Fixed and Flow.
 */
namespace DorriRo.Database.Models
{
	public enum ReadingMode : int
	{
	    Fixed = 0,
        Flow = 1,
        FixedLayout = Fixed,
        ReflowMode = Flow
	}
}
