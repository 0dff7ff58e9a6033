/*
 * Speaks a phrase aloud through text-to-speech.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface ITextToSpeechService
    {
        void Speak(string phrase);
    }
}
