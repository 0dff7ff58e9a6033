using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ObvaVex.Utils
{
    /// <summary>
    /// An INI file: sections ("[name]") holding "key=value" lines, kept in their order. The file is read on the first access
    /// (so that <see cref="Encoding"/>, set after the constructor, applies); a file without a path is empty and is only
    /// written by <see cref="Save(string)"/>. Lines starting with ';' or '#' are comments.
    /// </summary>
    public class INIFile
    {
        #region Fields
        private readonly string path;
        private Dictionary<string, List<Tuple<string, string>>> source;
        #endregion

        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="INIFile"/> class, empty and without a path.</summary>
        public INIFile() : this(null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="INIFile"/> class over the file of the path.</summary>
        /// <param name="path">Path of the file (empty file if null).</param>
        public INIFile(string path)
        {
            this.path = path;
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets the encoding of the file.</summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        /// <summary>Gets the names of the sections.</summary>
        public IEnumerable<string> Sections => Source.Keys;

        /// <summary>Gets the sections, each with its key and value pairs.</summary>
        public Dictionary<string, List<Tuple<string, string>>> Source => source ?? (source = Read());

        /// <summary>Gets the key and value pairs of the section (empty if there is no such section).</summary>
        /// <param name="section">Name of the section.</param>
        public List<Tuple<string, string>> this[string section] => Source.TryGetValue(section, out var fields) ? fields : new List<Tuple<string, string>>();
        #endregion

        #region Methods
        /// <summary>Adds the section if it is not there yet.</summary>
        /// <param name="section">Name of the section.</param>
        public void Add(string section)
        {
            if (!Source.ContainsKey(section))
                Source.Add(section, new List<Tuple<string, string>>());
        }

        /// <summary>Sets the value of the key in the section, adding the section and the key if needed.</summary>
        /// <param name="section">Name of the section.</param>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public void Add(string section, string key, string value)
        {
            Add(section);
            List<Tuple<string, string>> fields = Source[section];
            int index = fields.FindIndex(f => f.Item1 == key);
            if (index < 0)
                fields.Add(Tuple.Create(key, value));
            else
                fields[index] = Tuple.Create(key, value);
        }

        /// <summary>Gets the value of the key in the section, converted to the type of the default value.</summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="section">Name of the section.</param>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Value returned when the key is missing or its value can not be converted.</param>
        public T GetField<T>(string section, string key, T defaultValue)
        {
            string value = this[section].FirstOrDefault(f => f.Item1 == key)?.Item2;
            if (value == null)
                return defaultValue;

            try
            {
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>Removes the section.</summary>
        /// <param name="section">Name of the section.</param>
        public void Remove(string section) => Source.Remove(section);

        /// <summary>Saves the file to its path.</summary>
        public void Save() => Save(path);

        /// <summary>Saves the file to the path.</summary>
        /// <param name="filePath">Path of the file.</param>
        public void Save(string filePath)
        {
            var builder = new StringBuilder();
            foreach (var section in Source)
            {
                builder.Append('[').Append(section.Key).AppendLine("]");
                foreach (var field in section.Value)
                    builder.Append(field.Item1).Append('=').AppendLine(field.Item2);
            }

            File.WriteAllText(filePath, builder.ToString(), Encoding);
        }

        /// <summary>Indicates whether the section exists.</summary>
        /// <param name="section">Name of the section.</param>
        public bool SectionExists(string section) => Source.ContainsKey(section);

        /// <summary>Gets the names of the sections, or none if the file can not be read.</summary>
        public IEnumerable<string> TryGetSections()
        {
            try
            {
                return Sections.ToList();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        private Dictionary<string, List<Tuple<string, string>>> Read()
        {
            var sections = new Dictionary<string, List<Tuple<string, string>>>();
            if (path == null || !File.Exists(path))
                return sections;

            List<Tuple<string, string>> fields = null;
            foreach (string rawLine in File.ReadAllLines(path, Encoding))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;

                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out fields))
                        sections.Add(name, fields = new List<Tuple<string, string>>());
                }
                else if (fields != null)
                {
                    int equal = line.IndexOf('=');
                    fields.Add(equal < 0 ? Tuple.Create(line, string.Empty) : Tuple.Create(line.Substring(0, equal).Trim(), line.Substring(equal + 1).Trim()));
                }
            }

            return sections;
        }
        #endregion
    }
}
