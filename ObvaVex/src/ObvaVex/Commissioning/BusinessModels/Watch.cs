using System;
using System.Collections.Generic;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Value of a parameter sampled at a time
    /// </summary>
    public class WatchValue : EventArgs
    {
        public WatchValue(DateTime time, ValueUnion? value)
        {
            this.Time = time;
            this.Value = value;
        }

        public DateTime Time { get; }

        public ValueUnion? Value { get; }
    }

    /// <summary>
    /// Link of a parameter to its variable on a device: derived classes read and write the variable and report the values read while <see cref="IsMonitored"/>
    /// </summary>
    public abstract class Watch
    {
        private readonly LinkedList<WatchValue> values = new LinkedList<WatchValue>();

        /// <summary>
        /// Raised when a value read differs from the previous one
        /// </summary>
        public event EventHandler<WatchValue> ValueChanged;

        /// <summary>
        /// Indicates whether the variable is polled
        /// </summary>
        public bool IsMonitored { get; set; }

        /// <summary>
        /// Count of values kept in <see cref="Values"/>
        /// </summary>
        public int Capacity { get; set; } = 100;

        /// <summary>
        /// Last values read, the oldest first
        /// </summary>
        public IEnumerable<WatchValue> Values
        {
            get
            {
                lock (this.values)
                {
                    return new List<WatchValue>(this.values);
                }
            }
        }

        /// <summary>
        /// Reads the variable
        /// </summary>
        /// <returns>False when it could not be read</returns>
        public abstract bool Read(out ValueUnion value);

        /// <summary>
        /// Writes the variable
        /// </summary>
        /// <returns>False when the device did not accept the value</returns>
        public abstract bool Write(ValueUnion value);

        /// <summary>
        /// Records the value as the value of the variable
        /// </summary>
        public void Update(ValueUnion value)
        {
            this.OnValueRead(value);
        }

        /// <summary>
        /// Gives up a change not yet written: records the value before it as the value of the variable again
        /// </summary>
        public virtual void Revert(ValueUnion value)
        {
            this.Update(value);
        }

        /// <summary>
        /// Records a value read and raises <see cref="ValueChanged"/> when it differs from the previous one
        /// </summary>
        protected void OnValueRead(ValueUnion value)
        {
            var sample = new WatchValue(DateTime.Now, value);
            bool changed;
            lock (this.values)
            {
                changed = this.values.Count == 0 || !this.values.Last.Value.Value.Equals(value);
                this.values.AddLast(sample);
                while (this.values.Count > this.Capacity)
                {
                    this.values.RemoveFirst();
                }
            }

            if (changed)
            {
                this.ValueChanged?.Invoke(this, sample);
            }
        }
    }
}
