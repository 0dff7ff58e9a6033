/*
 * Stores log items in the app's sqlite log cache and queries them by device and period. It also
 * updates, purges and deletes that cache, and shows the values in the user's unit zone. The
 * database test points the application folder at a temporary directory and restores it in a
 * finally block. The conversion test switches the shared conversion service to the Imperial zone
 * and puts the previous zone back afterwards. Values in Celsius then read as Fahrenheit, while
 * units the zone doesn't convert are left as they are.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>
    /// The device logs cached in the sqlite database of the app, and the values of the logs shown in the unit
    /// system chosen by the user (switch to Imperial, °C values shown as °F).
    /// </summary>
    [Collection("Workspace")]
    public class LogsDatabaseTests
    {
        private static readonly UnitOfMeasure Celsius = UnitOfMeasure.Parse("DEGREE_CELSIUS");

        /// <summary>
        /// Each item is a REAL in degrees Celsius for SupplyTemp in log 1; only the device, date
        /// and value vary.
        /// </summary>
        private static LogItem Log(string device, DateTime date, float value)
        {
            return new LogItem(date, new ValueUnion(value), DataKind.REAL, Celsius, null) { DeviceUUID = device, VarName = "SupplyTemp", LogId = "1" };
        }

        [Fact]
        public async Task LogItems_AreStoredInTheDatabaseFile_AndQueriedByDeviceAndPeriod()
        {
            CommissioningConstants.ApplicationDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                ILogsDbService db = new LogsDatabase();
                // Now is cut to whole seconds in UTC, so the dates read back from the database
                // compare equal to the ones saved.
                DateTime now = new DateTime(DateTime.UtcNow.Ticks - DateTime.UtcNow.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                // quotes in a value go to sqlite as a parameter, not as SQL text
                string device = "dev'1\" OR 1=1 --";
                // The quoted device gets items 3 hours and 1 hour ago; another device gets one 2
                // hours ago.
                await db.SaveItemsAsync(new[] { Log(device, now.AddHours(-3), 20.5f), Log(device, now.AddHours(-1), 21.5f), Log("other", now.AddHours(-2), 1f) });
                // A seven-month-old item gives DeleteOldItems something to remove.
                await db.SaveItemAsync(Log(device, now.AddMonths(-7), 19f));

                Assert.True(File.Exists(Path.Combine(CommissioningConstants.DatabasesDir, "logCache.db")));
                Assert.Equal(4, db.GetDBVersion());
                Assert.True(db.HasLogsForDevice(device));
                // A prefix of the device id does not match, so the id is compared whole.
                Assert.False(db.HasLogsForDevice("dev"));
                Assert.Equal(3, (await db.GetItemsForDeviceAsync(device)).Count);

                // The period from two hours ago to now holds only the item from an hour ago.
                LogItem item = Assert.Single(await db.GetItemsForDeviceForPeriodAsync(device, now.AddHours(-2), now));
                Assert.Equal(now.AddHours(-1), item.Date);
                Assert.Equal("21.5", item.TextValue);
                Assert.Equal(DataKind.REAL, item.DataKind);
                Assert.Equal("DEGREE_CELSIUS", item.UoM.Id);
                // The converted value is 21.5 because the default zone leaves Celsius unchanged.
                Assert.Equal(21.5, item.ConvertedDoubleValue);
                // A null start sets no lower bound: the items from three hours and seven months
                // ago are both before the end.
                Assert.Equal(2, (await db.GetItemsForDeviceForPeriodAsync(device, null, now.AddHours(-2))).Count);

                item.TextValue = "22";
                // Saving an item that already has an Id updates it, and one row is affected.
                Assert.Equal(1, await db.SaveItemAsync(item));
                Assert.Equal("22", (await db.GetItemsAsync()).Single(l => l.Id == item.Id).TextValue);

                // DeleteOldItems removes the seven-month-old item and leaves the device's two
                // recent ones.
                Assert.True(db.DeleteOldItems());
                Assert.Equal(2, (await db.GetItemsForDeviceAsync(device)).Count);
                // CleanDBAsync removes the three items that remain and returns that count, the
                // other device's included.
                Assert.Equal(3, await db.CleanDBAsync());
                Assert.False(db.HasLogsForDevice("other"));

                // a database of another version is deleted at start (as on the first one): the logs downloaded next are stored again
                await db.SaveItemAsync(Log("other", now, 1f));
                // After DeleteDB the cache is empty, and later saves still store items.
                Assert.True(db.DeleteDB());
                Assert.False(db.HasLogsForDevice("other"));
                await db.SaveItemAsync(Log(device, now, 20f));
                Assert.True(db.HasLogsForDevice(device));
            }
            finally
            {
                // The application folder is reset even when an assertion fails, for the other
                // tests in the collection.
                CommissioningConstants.ApplicationDir = null;
            }
        }

        [Fact]
        public void ImperialZone_ShowsCelsiusValuesAsFahrenheit()
        {
            // The conversion service is shared, so the zone is saved here and restored in the
            // finally block.
            ConversionService service = BaseDataPresentationItem.ConversionService;
            ConversionZone previous = service.ConversionZone;
            try
            {
                LogItem item = Log("dev", DateTime.UtcNow, 20f);
                // The default zone NO leaves 20 °C as 20.
                Assert.Equal("NO", service.ConversionZone.Id);
                Assert.Equal(20, item.ConvertedDoubleValue);
                Assert.Equal("°C", item.UomSymbol);

                service.ConversionZone = service.AvailableZones.Single(z => z.Id == "Imperial");
                // In the Imperial zone 20 °C shows as 20 × 9/5 + 32 = 68 °F, compared to three
                // decimal places.
                Assert.Equal(68, item.ConvertedDoubleValue.Value, 3);
                Assert.Equal("°F", item.UomSymbol);
                var minusTen = new ValueUnion();
                minusTen.INT = -10;
                // The static conversion follows the same zone: -10 °C as an INT gives -10 × 9/5 +
                // 32 = 14 °F.
                Assert.Equal(14, BaseDataPresentationItem.GetConvertedDoubleValue(minusTen, DataKind.INT, Celsius, null));
                // a unit the zone does not convert stays as it is
                Assert.Equal(230f, service.ConvertValueFrom(new ValueUnion(230f), DataKind.REAL, UnitOfMeasure.Parse("VOLT")).REAL);
                Assert.Equal("V", service.GetSymbol(UnitOfMeasure.Parse("VOLT")));
            }
            finally
            {
                service.ConversionZone = previous;
            }
        }
    }
}
