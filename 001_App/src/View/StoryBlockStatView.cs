/*
 * Stat view for StoryStationBlock values whose inspect step does nothing.
 */
namespace App.View
{
    using App.DataTypes.Story;

    public class StoryBlockStatView : AbstractStatView<StoryStationBlock>
    {
        protected override void InspectImpl(StoryStationBlock inspectable, bool firstClicked)
        {
        }
    }
}
