/*
 * Names the two points of a scope: its beginning and its ending.
 */
namespace Torritix.Obviria.Configuration.Transform
{
	internal enum ScopeOccurence
	{
		Beginning,
		Ending
	}
}
