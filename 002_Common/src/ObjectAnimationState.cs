/*
 * Lists the animation states an object can be put in.
 */
namespace Common
{
	public enum ObjectAnimationState
	{
		NONE,
		IDLE,
		PROCESSING,
		NEED_REPAIR,
		BROKEN,
		DEFAULT,
		EAT,
		INTERACT,
		TURN_ON
	}
}
