namespace TaskForce
{
    using Engine.Audio;
    using Engine.Games.Action;

    /// <summary>
    /// <para>This is the voice player for the action game.</para>
    /// </summary>
    public class CVoicePlayer : IVoicePlayer
    {
        public CVoicePlayer()
        {
        }

        /// <summary>
        /// <para>This function plays a voice sample.</para>
        /// </summary>
        /// <param name="sampleName">The name of the sound sample.</param>
        public void Play(string sampleName)
        {
            // Forwards to the shared sound player. No handle to the playing sample is kept, so a
            // voice cannot be stopped through this class.
            API.SoundPlayer.PlaySound(sampleName);
        }

        /// <summary>
        /// <para>This function plays a voice sample.</para>
        /// </summary>
        /// <param name="sampleName">The name of the sound sample.</param>
        /// <param name="pan">The sound pan value.</param>
        public void Play(string sampleName, float pan)
        {
            // Pan is passed through unchanged.
            API.SoundPlayer.PlaySound(sampleName, pan);
        }
    }
}
