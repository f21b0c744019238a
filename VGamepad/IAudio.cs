namespace AudioPlayEx
{
    // Sound, haptics and screen services of the platform (AudioService on Android).
    public interface IAudio
    {
        void GiveHaptic(int v);

        /// <summary>
        /// fileName names a bundled sound such as "click.mp3".
        /// </summary>
        void PlayAudioFile(string fileName);

        void Vibrate(int v);

        bool ForceEnabled();

        void FullScreen();

        void GuideUser();
    }
}
