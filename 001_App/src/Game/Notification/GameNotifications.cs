/*
 * Keeps the active notifications in a list and the retired ones in a linked history, with a
 * version counter that views can compare against. Each "Tick" trigger counts every active
 * notification down and moves the expired ones to history; Remove moves one there directly. Only
 * the history is saved and loaded, so the active list is not restored from data. The constructor
 * subscribes to "Tick", so OnDestroyInstance must run to unsubscribe.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.DB.Support;
using Common;
using Common.DI;
using Common.Ext;
using UnityEngine;

namespace App.Game.Notification
{
	public class GameNotifications : IEnumerable<GameNotification>, IDestroiable, ILoadableData<GameNotificationsData>
	{
		public ulong Version => version;

		private readonly List<GameNotification> list = new List<GameNotification>();

		private readonly LinkedList<GameNotification> history = new LinkedList<GameNotification>();

		/// <summary>
		/// Starts at 1 and rises on Add, on every Remove call even when the item was absent, and on
		/// each expiry in Tick.
		/// </summary>
		private ulong version = 1;

		private readonly Inject<GameUniverse> universe = null!;

		public GameNotifications()
		{
			GameUniverse.Triggers.On("Tick", Tick);
		}

		public void OnDestroyInstance()
		{
			GameUniverse.Triggers.Off("Tick", Tick);
		}

		public void LoadData(GameNotificationsData? data)
		{
			if (data != null)
			{
				// History is replaced only for non-null data; a null load leaves the current
				// history as it is.
				history.Clear();
				data.History.ForEach(delegate(GameNotificationData notification)
				{
					history.AddLast(new GameNotification(notification));
				});
			}
		}

		private void Tick(string trigger, object arg)
		{
			int count = 0;

			list.RemoveAll(delegate(GameNotification notification)
			{
				// The countdown is lowered inside the RemoveAll predicate, so one call both ticks
				// and prunes: a Timeout of 20 expires on the 20th tick.
				notification.Timeout--;

				if (notification.Timeout <= 0)
				{
					count++;
					version++;

					history.AddLast(notification);

					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// Moves the notification with the smallest remaining Timeout into history, taking the
		/// first one on ties; an empty list is left unchanged.
		/// </summary>
		private void RemoveOne()
		{
			int count = list.Count;

			if (count == 0)
			{
				return;
			}

			int index = 0;
			for (int i = 1; i < count; i++)
			{
				if (list[i].Timeout < list[index].Timeout)
				{
					index = i;
				}
			}

			history.AddLast(list[index]);

			list.RemoveAt(index);
		}

		public IEnumerable<GameNotification> GetAll()
		{
			// Deleted entries are hidden; heavier ones come first, and older ones come first
			// within the same weight.
			return from notification in list
				where !notification.Deleted
				orderby notification.Weight descending, notification.CreatedAt
				select notification;
		}

		public IEnumerable<GameNotification> GetAllHistory()
		{
			// Newest first; notifications with the same date are ordered by ascending weight.
			return from notification in history
				orderby notification.CreatedAt descending, notification.Weight
				select notification;
		}

		/// <summary>
		/// A notification without a date gets the current game date; version rises so views
		/// redraw.
		/// </summary>
		public void Add(GameNotification notification)
		{
			if (notification.CreatedAt.IsEmpty()) notification.CreatedAt = GameDate.Now;
			list.Add(notification);
			version++;
		}

		public void Remove(GameNotification notification)
		{
			version++;

			if (list.Remove(notification))
			{
				history.AddLast(notification);
			}
		}

		public IEnumerator<GameNotification> GetEnumerator()
		{
			// Yields the raw active list in insertion order, including Deleted entries.
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public GameNotificationsData ToData()
		{
			return new GameNotificationsData
			{
				History = (from notification in history
				           select notification.ToData()).ToArray()
			};
		}
	}
}
