/*
 * Groups log records into sections of contiguous memory. Each record has a fixed size and sits at
 * MemoryOffset + index × RecordSize. AddRecord extends the first section that ends right before
 * the record or starts right after it; if there is none, it opens a new section.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    public class LogMemoryManager
    {
        public IEnumerable<LogMemorySection> Sections => sections;

        public uint MemoryOffset { get; }
        public uint RecordSize { get; }
        private readonly List<LogMemorySection> sections = new List<LogMemorySection>();

        public LogMemoryManager(uint memoryOffset, uint recordSize)
        {
            MemoryOffset = memoryOffset;
            RecordSize = recordSize;
        }

        public void AddRecord(uint recordIndex)
        {
            // Example: MemoryOffset 100, RecordSize 16, index 2 gives offset 132; a section
            // starting at 148 matches because 148 = 132 + 16.
            uint recordOffset = MemoryOffset + RecordSize * recordIndex;
            // A record already covered by a section matches neither end and opens a new section.
            // Sections that become contiguous through a new record are not joined.
            var adjacent = Sections.FirstOrDefault(item => (item.Offset == recordOffset + RecordSize) || (recordOffset == item.Offset + item.Size));
            if (adjacent == null)
            {
                adjacent = new LogMemorySection(recordIndex, recordOffset, RecordSize);
                sections.Add(adjacent);
            }
            else
            {
                adjacent.AddRecord(recordIndex, recordOffset, RecordSize);
            }
        }
    }

    public class LogMemorySection
    {
        public uint StartRecordIndex { get; private set; }
        public uint RecordsCount { get; private set; }

        public uint Offset { get; private set; }
        public uint Size { get; private set; }

        public LogMemorySection(uint index, uint offset, uint size)
        {
            StartRecordIndex = index;
            Offset = offset;
            Size = size;
            RecordsCount = 1;
        }

        public void AddRecord(uint index, uint offset, uint size)
        {
            // The record ends where the section starts, so the section moves back to the record's
            // offset and index.
            if (Offset == offset + size)
            {
                //Insert before
                Offset = offset;
                Size = Size + size;
                StartRecordIndex = index;
                RecordsCount++;
            }
            else if (offset == Offset + Size)
            {
                //Insert after
                Size = Size + size;
                RecordsCount++;
            }
        }
    }
}
