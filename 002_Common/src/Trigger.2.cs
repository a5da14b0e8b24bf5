/*
 * Callback signatures: a named trigger with one argument, and a parameterless one.
 */
namespace Common
{
	public delegate void Trigger(string name, object argument);
	public delegate void SimpleTrigger();
}
