// Stands in for Xamarin.Forms' ExportRendererAttribute of Xamarin.Forms.Platform.Android (not served): it names
// the renderer of a Forms control, through the HandlerAttribute of Xamarin.Forms.Core that Forms' registrar reads.
using System;

namespace Xamarin.Forms
{
    /// <summary>Registers the renderer of a Forms control.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>Registers the renderer of the control.</summary>
        /// <param name="handler">Type of the control.</param>
        /// <param name="target">Type of the renderer.</param>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            Handler = handler;
            Target = target;
        }

        /// <summary>Gets the type of the control.</summary>
        internal Type Handler { get; }

        /// <summary>Gets the type of the renderer.</summary>
        internal Type Target { get; }
    }
}
