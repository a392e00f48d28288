/*
 * Receives an event by name, with its data as text, and answers with a bool.
 */
namespace library.sys
{
	public interface IEventListener
	{
		bool handleEvent(string name, string data);
	}
}
