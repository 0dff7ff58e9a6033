/*
 * Shows a native popup menu anchored to the Android view that renders a Forms view. Each
 * dictionary key becomes a menu item title, and the matching action runs with the given context
 * when that item is clicked. Two flags guard the menu: a second request is ignored while a menu is
 * open, and only one selection is handled per menu. Dismissal resets both flags.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.Views;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidContextMenuService : IContextMenuService
    {
        /// <summary>
        /// True from Show until dismissal, so overlapping requests are dropped instead of stacking
        /// menus.
        /// </summary>
        private bool isShowing;
        /// <summary>
        /// Stops a second click from running another action before the dismiss event resets it.
        /// </summary>
        private bool optionSelected;

        #region --- Public methods ---

        public void ShowContextMenu<T>(T context, Xamarin.Forms.View viewRoot, Dictionary<string, Action<T>> menuItems)
        {
            if (isShowing)
            {
                return;
            }

            isShowing = true;

            // The context menu need to be placed the view
            Android.Widget.PopupMenu contextMenu = new Android.Widget.PopupMenu(new ContextThemeWrapper(Android.App.Application.Context, Resource.Style.ContextMenuStyle), Platform.GetRenderer(viewRoot).View, GravityFlags.End, Resource.Attribute.actionOverflowMenuStyle, 0);
            foreach (var menuItem in menuItems)
            {
                contextMenu.Menu.Add(menuItem.Key);
            }

            contextMenu.MenuItemClick += (sender, e) =>
            {
                if (optionSelected)
                {
                    return;
                }

                optionSelected = true;
                // Items are matched back by title, so two keys that render the same title would
                // run whichever key is looked up.
                string key = e.Item.TitleFormatted.ToString();
                if (menuItems.ContainsKey(key))
                {
                    menuItems[key](context);
                }
            };

            contextMenu.DismissEvent += (sender, e) =>
            {
                // Resetting here re-arms the service for the next menu, whether the menu closed by
                // selection or by cancellation.
                isShowing = false;
                optionSelected = false;
            };

            contextMenu.Show();
        }

        #endregion
    }
}
