using Common.Types;
using Common.UX;

namespace App.View.UX
{
    public partial class GameStationVisitStatsView
    {
        /// <summary>
        /// The visitors on the station and on their way against how many the station draws now;
        /// the tooltip tells today's visits: new, accepted, rejected and lost.
        /// </summary>
        private void Render()
        {
            if (!migrationFlow.Try(out var flow)) return;

            if (uiValue) uiValue.text = $"{flow.NowVisitorCapacity}/{UnityEngine.Mathf.RoundToInt(flow.InterestCapacity)}";

            var stats = migration.Try(out var instance) ? instance.TodayStats : null;
            if (tooltip)
                tooltip.Text = RichTexts.Bolded(L18N.T("game.station.visitors.label")) + (stats == null ? "" :
                    "\n" + L18N.T("game.station.visitors.new.label", stats.NewVisitCount) +
                    "\n" + L18N.T("game.station.visitors.accepted.label", stats.AcceptedVisitCount) +
                    "\n" + L18N.T("game.station.visitors.rejected.label", stats.RejectedVisitCount) +
                    "\n" + L18N.T("game.station.visitors.lost.label", stats.LostVisitCount));
        }
    }
}
