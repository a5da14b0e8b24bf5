/*
 * Saved form of the notification collection, which holds only the retired history.
 */
namespace App.Game.Notification
{
	public class GameNotificationsData
	{
		public GameNotificationData[] History = null!;
	}
}
