// Stand-in for System.Speech (the speech device), which Mono lacks. It holds only what
// Realtime Stock Reader calls, and writes each text that would be spoken as one line to
// standard output.
using System.Text;

namespace System.Speech.Synthesis
{
    public enum SayAs
    {
        NumberCardinal
    }

    public class Prompt
    {
    }

    public class PromptBuilder
    {
        internal StringBuilder text = new StringBuilder();

        public void AppendText(string textToSpeak)
        {
            text.Append(textToSpeak);
        }

        /// <summary>
        /// The sayAs hint is ignored here; System.Speech uses it to shape pronunciation.
        /// </summary>
        public void AppendTextWithHint(string textToSpeak, SayAs sayAs)
        {
            text.Append(textToSpeak);
        }
    }

    public class SpeechSynthesizer
    {
        public Prompt SpeakAsync(string textToSpeak)
        {
            Console.WriteLine(textToSpeak);
            return new Prompt();
        }

        public Prompt SpeakAsync(PromptBuilder promptBuilder)
        {
            return SpeakAsync(promptBuilder.text.ToString());
        }
    }
}
