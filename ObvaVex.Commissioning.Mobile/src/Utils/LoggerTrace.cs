/*
 * Collects trace lines in one static buffer shared across the app. The buffer keeps growing until
 * Clear is called.
 */
using System.Text;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class LoggerTrace
    {
        private static StringBuilder builder = new StringBuilder();

        public static void Write(params string[] lines)
        {
            foreach (var l in lines)
            {
                builder.AppendLine(l);
            }
        }

        /// <summary>
        /// Hides object.ToString so the static class can return the accumulated text.
        /// </summary>
        public new static string ToString()
        {
            return builder.ToString();
        }

        public static void Clear()
        {
            builder.Clear();
        }
    }
}
