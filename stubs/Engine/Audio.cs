// Plain stand-in for the unavailable engine: audio. A sound that plays prints "sound NAME"; sounds take no time.
using System;

namespace Engine.Audio
{
    #region CSource

    public class CSource
    {
        internal CSource(string sampleName)
        {
            mSampleName = sampleName;
        }

        public bool IsStopped { get { return true; } }
        public TTime StoppedTime { get { return TTime.Zero; } }

        public void Play()
        {
            Engine.Audio.API.SoundPlayer.PlaySound(mSampleName);
        }

        public void Play3D(TVector3 position)
        {
            Play();
        }

        public void Stop()
        {
        }

        private string mSampleName;
    }

    #endregion

    public interface IVoicePlayer
    {
        void Play(string sampleName);
        void Play(string sampleName, float pan);
    }
}

namespace Engine.Audio.API
{
    public static class SoundPlayer
    {
        public static void PlaySound(string sampleName)
        {
            Console.WriteLine("sound " + sampleName);
        }
    }
}
