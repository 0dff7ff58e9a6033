/*
 * Page whose layout and behaviour come entirely from its XAML markup and the InitContentPage base.
 */
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Services;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.Http;
using System.Diagnostics.CodeAnalysis;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class WelsaliaView : InitContentPage
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in the matching XAML. There is no other
        /// logic, so any change in behaviour belongs in the markup's bindings or the base page.
        /// </summary>
        public WelsaliaView()
        {
            InitializeComponent();
        }
    }
}
