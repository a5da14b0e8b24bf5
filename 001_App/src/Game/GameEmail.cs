/*
 * Holds one in-game email whose read and archived flags change only through its methods, and
 * converts to and from GameEmailData for storage. New emails get a fresh identifier, while emails
 * rebuilt from data keep their stored one.
 */
using System;
using App.DB.Data;
using App.DB.Support;
using App.Game.Content;

namespace App.Game
{
	public class GameEmail : ILoadableData<GameEmailData>
	{
		public string Uid { get; }
		public bool Read => read;
		public bool Archived => archived;
		public string    From    { get; set; }
		public string    To      { get; set; }
		public string    Subject { get; set; }
		public GameDate  CreatedAt  { get; set; }
		public string    Content    { get; set; }
		public GameContent Message { get; set; }
		public bool Important { get; set; }
		public bool Notify    { get; set; }
		public string Channel{ get; set; } = "inbox";
		
		bool read;
		bool archived;
		
		public GameEmail()
		{
			// Each new email gets its own GUID string, so its Uid is fixed at creation.
			Uid = Guid.NewGuid().ToString();
		}

		public GameEmail(GameEmailData data)
		{
			Uid			= data.Uid;
			read		= data.Read;
			archived	= data.Archived;
			Channel		= data.Channel;
			From		= data.From;
			To	    	= data.To;
			Subject		= data.Subject;
			CreatedAt	= data.CreatedAt;
			Content		= data.Content;
			Message		= data.Message;
			Important	= data.Important;
			Notify		= data.Notify;
		}
		
		public void MarkAsRead()
		{
			read = true;
		}

		public void Archive()
		{
			archived = true;
		}

		public void Restore()
		{
			archived = false;
		}
		
		/// <summary>
		/// Copies back the same twelve values the data constructor reads, so saving and reloading
		/// keeps them.
		/// </summary>
		public GameEmailData ToData() => new()
		{
			Uid        = Uid,
			Read       = Read,
			Archived   = Archived,
			Channel    = Channel,
			From       = From,
			To         = To,
			Subject    = Subject,
			CreatedAt  = CreatedAt,
			Content    = Content,
			Message    = Message,
			Important  = Important,
			Notify     = Notify,
		};
		
		protected bool Equals(GameEmail other)
		{
			// Only Uid and the read flag count, so one email compares unequal to itself before and
			// after MarkAsRead.
			return read == other.read && Uid == other.Uid;
		}

		public override bool Equals(object? obj)
		{
			if (obj is null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact same runtime type, so a subclass instance never equals a plain
			// GameEmail.
			if (obj.GetType() != GetType()) return false;
			return Equals((GameEmail)obj);
		}
	}
}
