/*
 * Margins of a printed page in points (1/72 inch), one per edge. CreateInMillimeters gives the
 * same margin on all four edges from a length in millimetres.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    /// <summary>
    /// Page margins, in points (1/72 inch).
    /// </summary>
    public class PageMargin
    {
        #region Properties

        /// <summary>
        /// Left margin in points.
        /// </summary>
        public double Left { get; }

        /// <summary>
        /// Top margin in points.
        /// </summary>
        public double Top { get; }

        /// <summary>
        /// Right margin in points.
        /// </summary>
        public double Right { get; }

        /// <summary>
        /// Bottom margin in points.
        /// </summary>
        public double Bottom { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the margins of a page.
        /// </summary>
        public PageMargin(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The same margin on all edges, from millimetres.
        /// </summary>
        public static PageMargin CreateInMillimeters(double millimeters)
        {
            double points = millimeters * 72 / 25.4;
            return new PageMargin(points, points, points, points);
        }

        #endregion
    }
}
