/*
 * Holds the player's emails in one linked list, newest first, with a per-email archived flag
 * instead of separate folders. Receive puts an email at the front, increments Version and raises
 * the static "Receive" trigger. Archive, Restore, Delete and Remove also increment Version when
 * they change state, so views can detect changes by comparing it. Story generators become emails
 * on the day whose number equals DayLeft, with placeholders filled from the universe. Paging
 * helpers filter by the archived flag and convert between page numbers and offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using App.DB.Data;
using App.DB.Support;
using Common;
using Common.Ext;
using Common.Types;
using UnityEngine;

namespace App.Game
{
    public class GameEmailbox : ILoadableData<GameEmailboxData>
    {
        /// <summary>
        /// Saved data is appended in stored order and ToData writes in list order, so a save and
        /// load round trip keeps emails newest first.
        /// </summary>
        public IReadOnlyCollection<GameEmail> Inbox => this._inbox;

        /// <summary>
        /// Counts unread emails in both the inbox and the archive.
        /// </summary>
        public int NotReadCount {
            get
            {
                var count = 0;
                foreach (var email in this._inbox)
                {
                    if (email.Read == false)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public uint Version { get; private set; }

        private readonly LinkedList<GameEmail> _inbox = new LinkedList<GameEmail>();
        /// <summary>
        /// Taken only around the insertion in Receive.
        /// </summary>
        private readonly object mutex = new object();
        public static Triggers Triggers { get; private set; } = new Triggers("Receive", "Remove");

        /// <summary>
        /// Unity runs this at startup before the first scene loads, so the static Triggers is
        /// rebuilt and handlers left over from an earlier play session are dropped when domain
        /// reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            Triggers = new Triggers("Receive", "Remove");
        }

        public GameEmailbox()
        {
        }
        
        public GameEmailbox(GameEmailboxData data)
        {
            if (data?.Inbox != null)
            {
                data.Inbox.ForEach(emailData => this._inbox.AddLast(new GameEmail(emailData)));
            }
        }

        /// <summary>
        /// Основной метод пагинации.
        /// </summary>
        /// <param name="offset">Смещение в пачке email-ов</param>
        /// <param name="limit">Сколько email-ов отобразится на одной странице</param>
        /// <param name="archived">Фильтр для отображения или писем из архива</param>
        public IEnumerable<GameEmail> FindAll(int offset, int limit, bool archived = false)
        {
            // For example, offset 10 and limit 5 return the 11th to 15th matching emails, newest
            // first.
            return Inbox
                // фильтр на показывать архив или входящие 
                .Where(email => email.Archived == archived)
                // начать отображать с определенного индекса
                .Skip(offset)
                // сколько ссобщений показывать на одной странице
                .Take(limit)
                ;
        }

        public void Receive(GameEmail inboxEmail)
        {
            lock (this.mutex) {
                this._inbox.AddFirst(inboxEmail);
                Version++;
            }


            // The trigger fires outside the lock, after Version has been incremented.
            Triggers.Invoke("Receive", inboxEmail);
        }

        public GameEmailboxData ToData()
        {
            return new GameEmailboxData()
            {
                Inbox = this._inbox
                    .Select(email => email.ToData())
                    .ToList()
            };
        }

        public void Archive(GameEmail email)
        {
            if (email.Archived == false)
            {
                email.Archive();
                Version++;
            }
        }

        public void Restore(GameEmail email)
        {
            if (email.Archived)
            {
                email.Restore();
                Version++;
            }
        }

        /// <summary>
        /// Отправляет письмо в архив, а если письмо уже находится в архиве - то удаляет его. 
        /// </summary>
        public void Delete(GameEmail email)
        {
            // Deleting takes two steps: the first call archives the email, and a second call on
            // the archived email removes it by reference. This path raises no "Remove" trigger.
            if (email.Archived)
            {
                this._inbox.Remove(email);

                Version++;
            }
            else
            {
                Archive(email);
            }
        }

        public void Receive(IEnumerable<StoryEmailGenerator> generators, GameUniverse universe)
        {
            // Only generators whose Day equals the current DayLeft produce mail, and nothing
            // records which generators have run, so each call on the same day receives them again.
            var dayLeft = universe.DayLeft;

            foreach (var generator in generators)
            {
                if (generator.Day == dayLeft)
                {
                    Receive(generator, universe);
                }
            }
        }

        public GameEmail Receive(StoryEmailGenerator generator, GameUniverse universe)
        {
            // "day" is DayLeft plus one, and "resources" joins the protagonist's public resources
            // as rich-text links separated by two spaces.
            var arguments = new Dictionary<string, string>()
            {
                ["day"] = (universe.DayLeft + 1).ToString(),
                ["resources"] = Common.UX.RichTexts.Links(universe.Protagonist.Resources.GetAllPublic(), "  "),
                ["now"] = universe.Now.ToString("yyyy-MM-dd"),
                ["nowTime"] = universe.Now.ToString("HH:mm"),
                ["nowDateTime"] = universe.Now.ToString("yyyy-MM-dd HH:mm"),
            };

            var email = generator.Generate(arguments);
            // CreatedAt is set to the game time after generation, replacing whatever the generator
            // put there.
            email.CreatedAt = universe.Now;

            Receive(email);

            return email;
        }

        public void Remove(GameEmail email)
        {
            // Matches by Uid rather than by reference, whether the email is archived or not.
            // Version is incremented and "Remove" fires even when nothing matched.
            this._inbox.RemoveAll(gameEmail => email.Uid == gameEmail.Uid);
            Version++;

            Triggers.Invoke("Remove", email);
        }

        public GameEmail FindEmail(string uid)
        {
            // Linear search from the newest email; returns the first email with this Uid, or null
            // when none matches.
            foreach (var email in this._inbox)
            {
                if (uid == email.Uid)
                {
                    return email;
                }
            }

            return null;
        }

        public int GetCount(bool archived = false) {
            return this.Inbox.Count(email => email.Archived == archived);
        }

        /// <summary>
        /// сколько максимум может быть страниц 
        /// </summary>
        public int GetPagesCount(int limit, bool archived = false)
        {
            // For example, 11 emails with limit 5 give ceil(2.2) = 3 pages, and no emails give 0.
            return (int)Math.Ceiling(GetCount(archived) / (double)limit);
        }

        public int GetPage(int offset, int limit) {
            // Pages are zero-based: offset 10 with limit 5 gives 2, and an unaligned offset of 7
            // rounds up to page 2 as well.
            return (int)Math.Ceiling(offset/ (double) limit);
        }

        public int GetOffset(int page, int limit) {
            // Page 2 with limit 5 gives offset 10, the inverse of GetPage for aligned offsets.
            return page * limit;
        }
    }
}
