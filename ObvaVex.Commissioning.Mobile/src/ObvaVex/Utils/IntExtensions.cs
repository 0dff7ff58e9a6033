namespace ObvaVex.Utils
{
    /// <summary>
    /// Extension methods of integers
    /// </summary>
    public static class IntExtensions
    {
        /// <summary>
        /// Rounds the size up to the next multiple of the alignment
        /// </summary>
        public static int AlignSize(this int size, int alignment)
        {
            return (size + alignment - 1) / alignment * alignment;
        }
    }
}
