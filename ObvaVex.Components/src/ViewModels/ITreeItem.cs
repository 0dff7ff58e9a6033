using ObvaVex.Components.Contracts;
using System.Collections;

namespace ObvaVex.Components.ViewModels
{
    /// <summary>General tree item interface.</summary>
    public interface ITreeItem : IHierarchyElement
    {
        /// <summary>Gets the collection of items inside the tree.</summary>
        IEnumerable Children { get; }

        /// <summary>Gets if this element contains a checkbox instead of a simple label.</summary>
        bool IsCheckable { get; }

        /// <summary>Gets or sets if the tree element should be showed expanded.</summary>
        bool IsExpanded { get; set; }

        /// <summary>Gets or sets if the tree element is checked/unchecked.</summary>
        bool IsChecked { get; set; }

        /// <summary>Gets or sets the name of the tree element class.</summary>
        string Name { get; set; }

        /// <summary>Gets if the item is selectable and can be used to obtain backup items.</summary>
        bool Selectable { get; }
    }
}
