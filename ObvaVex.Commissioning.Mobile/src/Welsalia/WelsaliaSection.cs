/*
 * A named value with change notifications, shaped like HttpSection: Value and Name are set through
 * the base SetProperty, and the constructor sets only Name.
 */
using System.Runtime.CompilerServices;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class WelsaliaSection : Components.Entities.NotificableEntity
    {
        public object Value
        {
            get => value; set => SetProperty(ref this.value, value);
        }

        private object value;

        public string Name
        {
            get => name; set => SetProperty(ref name, value);
        }

        private string name;

        public WelsaliaSection(string name) => Name = name;
    }
}
