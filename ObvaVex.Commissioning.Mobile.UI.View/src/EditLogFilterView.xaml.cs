/*
 * Edits a log filter while the page is shown. A Reset toolbar item is built once, added to the
 * secondary toolbar when the page appears and removed when it disappears, and the view model is
 * told about both events. Changes to the search entry are delayed before they reach the workspace.
 * Each keystroke stamps a shared time field, waits the refresh delay, and writes the text only if
 * no later keystroke has re-stamped the field in the meantime.
 */
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLogFilterView : OptionMenuContentPage
    {
        /// <summary>
        /// The timestamp of the last search text refresh.
        /// </summary>
        private DateTime lastSeachTextRefreshTime;

        /// <summary>
        /// The time to wait after last searh text refresh.
        /// </summary>
        private static readonly TimeSpan DELAY_REFRESH = new TimeSpan(0, 0, 0, 0, DELAY_REFRESH_MILLISECONDS);

        /// <summary>
        /// Delay to refresh search text
        /// </summary>
        private const int DELAY_REFRESH_MILLISECONDS = 500;

        /// <summary>
        /// The reset toolbar item
        /// </summary>
        private ToolbarItem resetFilterToolbarItem;

        /// <summary>
        /// Gets the ViewModel.
        /// </summary>
        /// <value>The view model.</value>
        private EditLogFilterViewModel ViewModel => BindingContext as EditLogFilterViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditLogFilterView"/> class.
        /// </summary>
        public EditLogFilterView()
        {
            InitializeComponent();

            // Built once and reused, so appearing again brings back the same item and does not
            // make a new one.
            resetFilterToolbarItem = new ToolbarItem()
            {
                Text = ApplicaStrings.LogFeatureResetFilter,
                Order = ToolbarItemOrder.Secondary, //priority: Primary, Secondary, Default
            };

            // The command comes from a binding on CmdResetFilter and is not assigned directly, so
            // it follows whatever view model is bound.
            resetFilterToolbarItem.SetBinding(ToolbarItem.CommandProperty, "CmdResetFilter");
        }

        /// <summary>
        /// Invoked whenever the page is about to be shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The Contains check stops a second copy being added when the page appears more than
            // once.
            if (resetFilterToolbarItem != null && !ToolbarItems.Contains(resetFilterToolbarItem))
            {
                ToolbarItems.Add(resetFilterToolbarItem);
            }

            OnToolbarItemAdded();

            ViewModel?.OnAppear();
        }

        /// <summary>
        /// Invoked whenever the page is no longer shown
        /// </summary>
        protected override void OnDisappearing()
        {
            // The view model is notified first, before the toolbar is torn down, which is the
            // reverse of the order in OnAppearing.
            ViewModel?.OnDisappear();

            // Removing the item here pairs with the add in OnAppearing, so the item exists only
            // while the page is visible.
            if (resetFilterToolbarItem != null && ToolbarItems.Contains(resetFilterToolbarItem))
            {
                ToolbarItems.Remove(resetFilterToolbarItem);
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Changing the search text. This is delayed to improve search performance.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
#pragma warning disable CS4014
            // CS4014 is suppressed because the returned task is not awaited, so the handler
            // returns at once. The stamp field is shared by every pending action, and only the
            // action that finds the stamp still at least DELAY_REFRESH old applies its own text.
            var refreshTime = DateTime.UtcNow;
            this.lastSeachTextRefreshTime = refreshTime;
            TaskUtils.DoAction(() =>
            {
                //Wait some time to refresh search text

                // For example, keystrokes at 0 ms and 200 ms: at 500 ms the first action sees 300
                // ms since the stamp and skips. At 700 ms the second sees 500 ms and sets its
                // text.
                TaskUtils.Delay(DELAY_REFRESH_MILLISECONDS);

                //Set the search text value
                if (this.lastSeachTextRefreshTime == refreshTime && DateTime.UtcNow - this.lastSeachTextRefreshTime >= EditLogFilterView.DELAY_REFRESH)
                    if (ViewModel != null)
                        ViewModel.MobileWorkspace.SearchText = e.NewTextValue;
            }, "Entry_TextChanged");
#pragma warning restore CS4014
        }
    }
}
