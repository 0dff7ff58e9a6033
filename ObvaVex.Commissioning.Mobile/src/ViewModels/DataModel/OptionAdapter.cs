using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>An option of a page: its key, the name shown, the value chosen and the action run when the option is tapped.</summary>
    public class OptionAdapter : NotificableEntity
    {
        private string value;

        /// <param name="key">Key of the option in its page</param>
        /// <param name="name">Name shown</param>
        /// <param name="value">Value shown</param>
        /// <param name="action">Action run by <see cref="Select"/></param>
        /// <param name="isReadOnly">Whether tapping the option does nothing</param>
        public OptionAdapter(string key, string name, string value, Func<OptionAdapter, Task> action, bool isReadOnly)
        {
            Key = key;
            Name = name;
            this.value = value;
            Select = new DelegateCommand(() => action(this), () => !isReadOnly);
        }

        /// <summary>Gets the key of the option.</summary>
        public string Key { get; }

        /// <summary>Gets the name shown.</summary>
        public string Name { get; }

        /// <summary>Gets or sets the value shown.</summary>
        public string Value { get => value; set => SetProperty(ref this.value, value); }

        /// <summary>Gets the command run when the option is tapped.</summary>
        public ICommand Select { get; }
    }
}
