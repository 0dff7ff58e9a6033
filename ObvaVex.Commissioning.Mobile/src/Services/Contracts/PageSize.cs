/*
 * Size of a printed page in points (1/72 inch), with the name the print attributes show. The PDF
 * export of the parameter list and the disclaimer print on ISO A4.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    /// <summary>
    /// Page size, in points (1/72 inch).
    /// </summary>
    public class PageSize
    {
        #region Properties

        /// <summary>
        /// ISO A4 page: 210 x 297 mm.
        /// </summary>
        public static PageSize IsoA4 { get; } = new PageSize("ISO_A4", 595, 842);

        /// <summary>
        /// Name of the page size.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Width in points.
        /// </summary>
        public double Width { get; }

        /// <summary>
        /// Height in points.
        /// </summary>
        public double Height { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a page size.
        /// </summary>
        public PageSize(string name, double width, double height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        #endregion
    }
}
