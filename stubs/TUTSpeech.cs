// Stand-in for the interop of the Windows speech engine (a COM library that cannot be had here):
// SpVoice hands the text to Debian's espeak-ng, which does the speaking, in a process of its own.
using System.Diagnostics;

namespace TUTSpeech
{
    public enum SpeechVoiceSpeakFlags { SVSFlagsAsync = 1 }

    public interface SpVoice
    {
        void Speak(string Text, SpeechVoiceSpeakFlags Flags);
        bool WaitUntilDone(int msTimeout);
    }

    public class SpVoiceClass : SpVoice
    {
        private Process speaking;

        public void Speak(string Text, SpeechVoiceSpeakFlags Flags)
        {
            speaking = Process.Start(new ProcessStartInfo("espeak-ng", "\"" + Text + "\"") { UseShellExecute = false });
            if ((Flags & SpeechVoiceSpeakFlags.SVSFlagsAsync) == 0)
                speaking.WaitForExit();
        }

        public bool WaitUntilDone(int msTimeout)
        {
            return speaking == null || speaking.WaitForExit(msTimeout);
        }
    }
}
