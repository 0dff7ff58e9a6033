/*
 * Speaks a phrase with the Android text-to-speech engine. The engine is created on the first call
 * and speaks once it reports initialization. Later calls speak at once.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using System;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidTextToSpeechService : Java.Lang.Object, ITextToSpeechService, TextToSpeech.IOnInitListener
    {
        private string toSpeak;
        private TextToSpeech speaker;

        public void OnInit([GeneratedEnum] OperationResult status)
        {
            if (status.Equals(OperationResult.Success))
            {
                // Speaks the latest stored phrase. If Speak was called again during
                // initialization, the newer phrase is said.
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }

        public void Speak(string phrase)
        {
            toSpeak = phrase;

            // Flush mode drops anything still queued, so each call interrupts the previous speech.
            if (speaker == null)
            {
                speaker = new TextToSpeech(Platform.AppContext, this);
            }
            else
            {
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }
    }
}
