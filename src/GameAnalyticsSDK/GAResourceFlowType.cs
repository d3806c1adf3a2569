/*
 * Lists three flow directions; Undefined comes first, so it is the default.
 */
namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType
	{
		Undefined,
		Source,
		Sink
	}
}
