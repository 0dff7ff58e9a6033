using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>
    /// Page of the tags of the parameters: the parameter list shows only the parameters of the enabled tags (all of them
    /// when no tag is enabled).
    /// </summary>
    public class FilterViewModel : BaseMobileNavigableViewModel
    {
        #region Internal class
        /// <summary>A tag of the list; enabling or disabling it filters the parameter list again.</summary>
        public class FilterAdapter
        {
            private readonly Tag tag;
            private readonly FilterViewModel owner;
            public string Name => tag.Name;
            public bool Enabled
            {
                get => tag.Enabled;
                set
                {
                    tag.Enabled = value;
                    owner.MobileWorkspace.ProcessParametersOperation(null);
                }
            }
            public FilterAdapter(Tag tag, FilterViewModel owner)
            {
                this.tag = tag;
                this.owner = owner;
            }
        }
        #endregion

        #region Properties
        /// <summary>Gets the tags of the parameters.</summary>
        public List<FilterAdapter> Filters => MobileWorkspace.AvailableTags.Where(t => t.Name != "(None)").Select(t => new FilterAdapter(t, this)).ToList();
        #endregion
    }
}
