/*
 * Field holder for one notification's saved state, written by GameNotification.ToData and read by
 * its data constructor.
 */
namespace App.Game.Notification
{
	public class GameNotificationData
	{
		public string Uid;
		public string Icon;
		public string Message;
		public GameDate CreatedAt;
		public int Timeout;
		public int Weight;
		
		public string LinkType;
		public string LinkUid;
	}
}
