namespace ObvaVex.Components.Services
{
    /// <summary>The interface to be used to manage the clipboard.</summary>
    public interface IClipboardService
    {
        /// <summary>Obtains text from the clipboard.</summary>
        /// <returns>Text obtained from the clipboard.</returns>
        string GetText();

        /// <summary>Save the given text to the clipboard.</summary>
        /// <param name="text">The text to be saved.</param>
        void SetText(string text);

        /// <summary>Verifies if specified data is stored in the clipboard.</summary>
        /// <typeparam name="T">The type of data.</typeparam>
        /// <returns>true if the specified data is stored; otherwise false.</returns>
        bool ContainsData<T>() where T : class;

        /// <summary>Gets specified data from the clipboard.</summary>
        /// <typeparam name="T">The type of data.</typeparam>
        /// <returns>The specified data instance.</returns>
        T GetData<T>() where T : class;

        /// <summary>Stores data in the clipboard.</summary>
        /// <typeparam name="T">The type of data.</typeparam>
        /// <param name="data">The data instance to store.</param>
        void SetData<T>(T data) where T : class;

        /// <summary>Clears the clipboard.</summary>
        void Clear();
    }
}
