/*
 * Lists the animation states an actor can be shown in.
 */
namespace Common
{
	public enum ActorAnimationState
	{
		IDLE,

		WALK,
		INTERACT,
		SEAT,
	}
}
