/*
 * Stores LogItem rows in a SQLite file, logCache.db, in the app's databases directory, and offers
 * device- and period-filtered queries, saves, deletes and resets. The constructor creates the
 * directory, opens one async connection and ensures the table exists before any other member uses
 * it. Several members block on async calls to return synchronous results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ObvaVex.Targeting;
using ObvaVex.Utils;

using Pribero.Compiler.DataModel;

using SQLite;

using Xamarin.Essentials;

using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class LogsDatabase : ILogsDbService
    {        
        private readonly string dbPath;
        private readonly SQLiteAsyncConnection database;

        public int GetDBVersion() => 4;

        public LogsDatabase()
        {
            // Any setup failure is caught, so construction itself does not throw.
            try
            {
                // Create directories, if they don't already exist
                System.IO.Directory.CreateDirectory(ObvaVex.Commissioning.CommissioningConstants.DatabasesDir);

                // Set path to file on device
                dbPath = PathUtils.Combine(ObvaVex.Commissioning.CommissioningConstants.DatabasesDir, "logCache.db");

                // Initialize the database asynchronously
                database = new SQLiteAsyncConnection(dbPath, true);
                // Waits so the table exists before the constructor returns.
                database.CreateTableAsync<LogItem>().Wait();
            }
            catch(Exception) { }
        }

        public bool HasLogsForDevice(string deviceUUID) => database.Table<LogItem>().FirstOrDefaultAsync(l => l.DeviceUUID == deviceUUID).GetAwaiter().GetResult() != null;

        public bool DeleteOldItems()
        {
            try
            {
                // Loads every row, keeps those dated more than six months before now in UTC, and
                // deletes them one at a time; any exception makes the result false.
                GetItemsAsync().GetAwaiter().GetResult().Where(dbLog => dbLog.Date < DateTime.UtcNow.AddMonths(-6)).ForEach(item => DeleteItemAsync(item).GetAwaiter().GetResult());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<List<LogItem>> GetItemsAsync() => await database.Table<LogItem>().ToListAsync();

        public async Task<List<LogItem>> GetItemsForDeviceAsync(string deviceUUID) => await database.Table<LogItem>().Where(log => log.DeviceUUID == deviceUUID).ToListAsync();

        public async Task<List<LogItem>> GetItemsForDeviceForPeriodAsync(string deviceUUID, DateTime? startTimeUtc, DateTime? endTimeUtc)
        {
            AsyncTableQuery<LogItem> query = database.Table<LogItem>().Where(log => log.DeviceUUID == deviceUUID);

            if (startTimeUtc.HasValue)
            {
                // Bounds become whole seconds since DateAndTime.MinValue, rounded to nearest by
                // Convert.ToUInt32, which throws for values outside the uint range.
                uint startEpoch = Convert.ToUInt32((startTimeUtc.Value - DateAndTime.MinValue).TotalSeconds);
                // Both bounds are exclusive and compare only EpochSec, ignoring Ticks: with
                // startEpoch 100, a row at 100.7 s has EpochSec 100 and is left out.
                query = query.Where(l => startEpoch < l.EpochSec); 
            }

            if (endTimeUtc.HasValue)
            {
                uint endEpoch = Convert.ToUInt32((endTimeUtc.Value - DateAndTime.MinValue).TotalSeconds);
                query = query.Where(l => l.EpochSec < endEpoch); 
            }
            
            return await query.ToListAsync();
        }

        /// <summary>
        /// The true argument runs all inserts in one transaction.
        /// </summary>
        public async Task<int> SaveItemsAsync(IEnumerable<LogItem> items) => await database.InsertAllAsync(items, true);

        public async Task<int> SaveItemAsync(LogItem item)
        {
            // A nonzero Id marks a row already stored.
            if (item.Id != 0)
                return await database.UpdateAsync(item);
            else
                return await database.InsertAsync(item);
        }

        public async Task<int> DeleteItemAsync(LogItem item) => await database.DeleteAsync(item);

        /// <summary>
        /// Removes every row but keeps the table.
        /// </summary>
        public async Task<int> CleanDBAsync() => await database.DeleteAllAsync<LogItem>();

        public bool DeleteDB()
        {
            try
            {
                // Dropping and recreating rebuilds the table from LogItem's current columns.
                database.DropTableAsync<LogItem>().Wait();
                database.CreateTableAsync<LogItem>().Wait();
                return true;
            }
            catch (Exception) { }
            return false;
        }
    }
}
