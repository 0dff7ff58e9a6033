/*
 * Collects the issues found while a configuration is applied: Add wraps each description in a
 * Diagnostic and keeps them in the order added.
 */
using System.Collections.Generic;
using ObvaVex.Serialization;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Issues found while a configuration was applied
    /// </summary>
    public class DiagnosticsContainer
    {
        private readonly List<Diagnostic> issues = new List<Diagnostic>();

        /// <summary>
        /// Returns the list itself, not a copy, so later Add calls show up to holders of this
        /// sequence.
        /// </summary>
        public IEnumerable<Diagnostic> Issues => this.issues;

        public void Add(string description)
        {
            this.issues.Add(new Diagnostic(description));
        }
    }
}
