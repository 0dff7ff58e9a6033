namespace ObvaVex.Components.Services
{
    /// <summary>Interface to be used to translate a string.</summary>
    public interface ITranslator
    {
        /// <summary>
        /// Translate a text from a language to another.
        /// </summary>
        /// <param name="text">Text to be translated.</param>
        /// <param name="sourceLanguage">The name language of the input text.</param>
        /// <param name="targetLanguage">The name of the language to be translated to.</param>
        /// <returns>Translated text to the target language (null if not able to translate).</returns>
        string Translate(string text, string sourceLanguage, string targetLanguage);
    }
}
