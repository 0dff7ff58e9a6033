/*
 * Reads and writes entries in the running application's shared resource dictionary by key. On
 * read, colour values become hex strings. Failures come back as null or false instead of an
 * exception.
 */
using ObvaVex.Commissioning.Contracts;
using System;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class ResourcesDictionaryService : IResourcesDictionaryService
    {
        public object Get(string key)
        {
            try
            {
                var value = Xamarin.Forms.Application.Current.Resources[key];
                if (value is Color)
                {
                    Color color = (Color)value;
                    // Each channel is scaled from 0–1 to 0–255 and written in R, G, B, A order,
                    // with alpha last. For example, opaque red (1, 0, 0, 1) becomes "#FF0000FF".
                    value = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
                }

                return value;
            }
            catch (Exception)
            { }
            finally
            { }

            // Reached only when the lookup or conversion throws, so callers cannot tell a failed
            // lookup from a stored null.
            return null;
        }

        public bool Set(string key, object value)
        {
            try
            {  
                Xamarin.Forms.Application.Current.Resources[key] = value;
                return true;
            }
            catch
            { }

            return false;
        }
    }
}
