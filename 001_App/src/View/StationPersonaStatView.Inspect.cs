namespace App.View
{
    public partial class StationPersonaStatView
    {
        /// <summary>
        /// Hides the panel and forgets its visit; a camera following that visit stops following.
        /// </summary>
        public void Uninspect()
        {
            var miniView = visit?.Result?.MiniView;
            if (miniView && cameraMovement.Try(out var movement) && movement.FollowToObject == miniView.transform)
            {
                movement.FollowToObject = null;
            }

            visit = null;
            gameObject.SetActive(false);
        }
    }
}
