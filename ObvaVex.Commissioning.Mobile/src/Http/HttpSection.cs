/*
 * A named value with change notifications. WelsaliaWatch names one "@" plus a parameter name and
 * listens to it, and WelsaliaManager writes read results into Value as plain objects.
 */
using System.Runtime.CompilerServices;
using ObvaVex.Commissioning.Mobile.Welsalia;

namespace ObvaVex.Commissioning.Mobile.Http
{
    public class HttpSection : Components.Entities.NotificableEntity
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

        public HttpSection(string name) => Name = name;
    }
}
