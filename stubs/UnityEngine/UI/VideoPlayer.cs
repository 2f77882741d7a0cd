// Stand-in for Unity's UnityEngine.Video.VideoPlayer (plain, headless): no picture; Play runs for a short fixed time of unscaled time.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        /// <summary>How long every video "plays", in unscaled seconds.</summary>
        internal const float PlaySeconds = 2f;

        private bool m_Playing;
        private float m_StartTime;

        public bool isPlaying
        {
            get { return m_Playing && Time.unscaledTime < m_StartTime + PlaySeconds; }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.unscaledTime;
            Host.Print("[video] play");
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
