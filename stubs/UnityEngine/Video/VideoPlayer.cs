// Stands in for UnityEngine.Video (VideoPlayer, VideoClip): a player plays from when it is enabled for its clip's length.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour
    {
        double start;
        bool playing;

        public VideoClip clip { get; set; }

        public bool isPlaying { get { return playing && clip != null && Time.unow < start + clip.length; } }

        public void Play() { playing = true; start = Time.unow; }

        public void Stop() { playing = false; }

        void OnEnable() { Play(); }

        void OnDisable() { Stop(); }
    }
}
