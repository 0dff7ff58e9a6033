/*
 * Contract for a local store of LogItem records tied to device UUIDs. The synchronous calls check
 * for logs, run maintenance and report the version, while the async calls save, delete and query
 * records and return Task results. Period queries take nullable start and end bounds.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface ILogsDbService
    {
        bool HasLogsForDevice(string deviceUUID);

        bool DeleteOldItems();

        bool DeleteDB();

        int GetDBVersion();

        Task<int> SaveItemAsync(LogItem item);

        Task<int> SaveItemsAsync(IEnumerable<LogItem> item);

        Task<int> DeleteItemAsync(LogItem item);

        Task<int> CleanDBAsync();

        Task<List<LogItem>> GetItemsAsync();

        Task<List<LogItem>> GetItemsForDeviceAsync(string deviceUUID);

        Task<List<LogItem>> GetItemsForDeviceForPeriodAsync(string deviceUUID, DateTime? startTimeUtc, DateTime? endTimeUtc);
    }
}
