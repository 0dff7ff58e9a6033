/*
 * Stores DataLogRecord entries keyed by index and always enumerates them in ascending index order,
 * whatever the insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs
{
    public class DataLogRecordsCollection : IEnumerable<DataLogRecord>
    {

        /// <summary>
        /// Dictionary lookup, so an index that was never added throws KeyNotFoundException.
        /// </summary>
        public DataLogRecord this[uint recordIndex] => records[recordIndex];

        private Dictionary<uint, DataLogRecord> records = new Dictionary<uint, DataLogRecord>();


        public DataLogRecordsCollection()
        {
        }

        #region Methods

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the index is already present.
        /// </summary>
        public void Add(uint index, uint timestamp, bool? powerOn = null, byte[] payload = null)
        {
            records.Add(index, new DataLogRecord(index: index, timestamp: timestamp, powerOn: powerOn, payload: payload));

        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Builds a freshly sorted sequence on every enumeration.
        /// </summary>
        public IEnumerator<DataLogRecord> GetEnumerator() => records.Values.OrderBy(item => item.Index).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => records.Values.OrderBy(item=>item.Index).GetEnumerator();

        #endregion 
    }
}
