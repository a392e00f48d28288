/*
 * Names the five states a communication can report.
 */
namespace library.io
{
	public enum CommState
	{
		STATUS_READY,
		STATUS_WORKING,
		STATUS_RESPONSE_READY,
		STATUS_ERROR,
		STATUS_CLOSED
	}
}
