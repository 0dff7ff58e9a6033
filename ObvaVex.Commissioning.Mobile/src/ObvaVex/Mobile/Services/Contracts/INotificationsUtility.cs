namespace ObvaVex.Mobile.Services.Contracts
{
    /// <summary>Sounds and vibrations that tell the user an action has happened (a tag read, a write done).</summary>
    public interface INotificationsUtility
    {
        /// <summary>Gets the names of the tones the device can play.</summary>
        string[] GetTones();

        /// <summary>Plays the tone.</summary>
        /// <param name="tone">Name of the tone.</param>
        void PerformBeep(string tone);

        /// <summary>Plays the tone of a failed action.</summary>
        void PerformNegativeBeep();

        /// <summary>Plays the tone of a successful action.</summary>
        void PerformPositiveBeep();

        /// <summary>Stops the tone being played.</summary>
        void StopBeep();

        /// <summary>Vibrates the device.</summary>
        /// <param name="milliseconds">Duration of the vibration.</param>
        void Vibrate(int milliseconds);
    }
}
