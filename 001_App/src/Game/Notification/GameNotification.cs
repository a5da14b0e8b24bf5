/*
 * Holds one in-game notification: icon, message, creation date, a countdown, a sort weight and an
 * optional link type and uid. It is built empty with a fresh uid, copied from another instance, or
 * rebuilt from saved GameNotificationData. ToData turns it back into that saved form.
 */
using System;
using App.DB.Support;
using UnityEngine;

namespace App.Game.Notification
{
	public class GameNotification : ILoadableData<GameNotificationData>
	{
		public string Uid { get; }

		public string Icon;

		public string Message;

		public GameDate CreatedAt { get; internal set; }

		/// <summary>
		/// The owning collection lowers this by one on each tick and retires the notification once
		/// it reaches zero or below.
		/// </summary>
		public int Timeout = 20;

		/// <summary>
		/// Active notifications with a higher weight are listed first.
		/// </summary>
		public int Weight;

		public bool Deleted;
		
		public string LinkType;
		public string LinkUid;

		public GameNotification(GameNotificationData data)
		{
			// With null data, Uid stays null and Timeout keeps its default of 20.
			if (data != null)
			{
				Uid = data.Uid;
				Icon = data.Icon;
				Message = data.Message;
				CreatedAt = data.CreatedAt;
				Timeout = data.Timeout;
				Weight = data.Weight;
				
				LinkType = data.LinkType;
				LinkUid = data.LinkUid;
			}
		}

		public GameNotification()
		{
			Uid = Guid.NewGuid().ToString();
		}

		public GameNotification(GameNotification original)
		{
			Uid = original.Uid;
			Icon = original.Icon;
			Message = original.Message;
			Timeout = original.Timeout;
			Weight = original.Weight;
			CreatedAt = original.CreatedAt;
			Deleted = original.Deleted;
		}

		private bool Equals(GameNotification other)
		{
			// Compares Uid, Icon, Message, Weight and Deleted, and ignores Timeout, CreatedAt and
			// the link fields.
			return Icon == other.Icon && Message == other.Message && Weight == other.Weight && Deleted == other.Deleted && Uid == other.Uid;
		}

		public GameNotificationData ToData()
		{
			return new GameNotificationData
			{
				Uid = Uid,
				Icon = Icon,
				Message = Message,
				CreatedAt = CreatedAt,
				Timeout = Timeout,
				Weight = Weight,
				LinkType = LinkType,
				LinkUid = LinkUid
			};
		}
	}
}
