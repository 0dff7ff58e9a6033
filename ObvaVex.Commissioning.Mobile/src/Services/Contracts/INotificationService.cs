/*
 * Posts a notification with a title, an integer id and string key-value arguments.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface INotificationService
    {
        void Notify(string title, int id, Dictionary<string, string> args);
    }
}
