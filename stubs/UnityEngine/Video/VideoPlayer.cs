// Stand-in for UnityEngine.Video: a player keeps its source and plays for as long as it is told to; no picture.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoPlayer : Behaviour
    {
        public VideoSource source { get; set; }
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}
