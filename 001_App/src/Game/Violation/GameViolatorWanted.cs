using System;
using App.Game.Support;
using Common.Ext;
using Common.Types;
using Common.UX;
using Newtonsoft.Json;

namespace App.Game.Violation
{
    /// <summary>
    /// Serializable so that a wanted entry can be saved and loaded with its period, state and known
    /// details.
    /// </summary>
    [Serializable]
    public class GameViolatorWanted : IToRichText
    {
        /// <summary>
        /// Шанс появления в списке розыска человека в мире.
        /// </summary>
        public float Chance = 1f;

        /// <summary>
        /// Начало розыска профиля.
        /// </summary>
        public GameDate StartDate = GameDate.Empty;

        /// <summary>
        /// Дата окончания розыска.
        /// </summary>
        public GameDate EndDate = GameDate.Empty;

        /// <summary>
        /// Состояние профиля.
        /// </summary>
        public GameViolatorWantedState State;

        /// <summary>
        /// Информация о профиле.
        /// </summary>
        public GameViolatorWantedInfo Info = new GameViolatorWantedInfo();

        /// <returns>true, если профиль доступен для охоты</returns>
        public bool IsAvailable()
        {
            // Only entries that are not started or in progress can pass; the date part then also
            // has to hold.
            return (State == GameViolatorWantedState.NOT_STARTED || State == GameViolatorWantedState.IN_PROGRESS) &&
                   (EndDate.IsEmpty() || !EndDate.IsBefore(GameDate.Now));
        }

        public string ToRichText()
        {
            var text = new RichTextBuilder();

            // The known details come first, and the reward line is always appended after them on a
            // new line.
            text.Append(Info.ToRichText());

            // The reward is computed from this whole entry, so it can change with the period and
            // state.
            text.AppendLine().Append(L18N.T("gm.award.of.found.violator",
                RichTexts.Links(GameCosts.AwardOf(this))
            ));

            return text.ToString();
        }
    }
}
