using System;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>Shows the menu of the actions of an item of a list.</summary>
    public interface IContextMenuService
    {
        /// <summary>Shows the menu by the view of the item; the action of the entry picked runs with the item.</summary>
        /// <typeparam name="T">Type of the item.</typeparam>
        /// <param name="context">The item.</param>
        /// <param name="viewRoot">View the menu is shown by.</param>
        /// <param name="menuItems">Texts of the entries and their actions.</param>
        void ShowContextMenu<T>(T context, Xamarin.Forms.View viewRoot, Dictionary<string, Action<T>> menuItems);
    }
}
