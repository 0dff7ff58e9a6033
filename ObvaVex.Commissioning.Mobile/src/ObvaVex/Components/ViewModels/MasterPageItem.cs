using System;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Components.ViewModels
{
    /// <summary>An entry of the side menu: its title and icon, and the view model shown when it is tapped.</summary>
    public class MasterPageItem
    {
        /// <summary>Gets or sets the image of the entry.</summary>
        public string IconSource { get; set; }

        /// <summary>Gets or sets whether the entry can be tapped.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Gets or sets the function that gives the view model to show when the entry is tapped.</summary>
        public Func<BaseMobileNavigableViewModel> ProduceTargetViewModel { get; set; }

        /// <summary>Gets or sets the title of the entry.</summary>
        public string Title { get; set; }
    }
}
