using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Parameter of a category whose values the device keeps in its own form (diagnostics, analyser: see <see cref="Reports.ModelsConstants"/>)
    /// </summary>
    public class CategoryParameter : Parameter
    {
        public CategoryParameter(ParameterData data)
            : base(data)
        {
        }
    }
}
