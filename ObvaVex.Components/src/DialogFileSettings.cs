using System;

namespace ObvaVex
{
    /// <summary>Settings of a dialog that asks for files.</summary>
    public class DialogFileSettings
    {
        /// <summary>Initializes a new instance of the <see cref="DialogFileSettings"/> class.</summary>
        /// <param name="title">Title of the dialog.</param>
        /// <param name="defaultFileName">File name initially proposed.</param>
        /// <param name="defaultExtension">Default extension of the files.</param>
        /// <param name="filters">Pairs of extension and description of the files offered.</param>
        /// <param name="initialDirectory">Directory initially opened.</param>
        /// <param name="multiSelect">True if several files can be chosen.</param>
        public DialogFileSettings(string title, string defaultFileName, string defaultExtension, Tuple<string, string>[] filters, string initialDirectory, bool multiSelect)
        {
            Title = title;
            DefaultFileName = defaultFileName;
            DefaultExtension = defaultExtension;
            Filters = filters ?? new Tuple<string, string>[0];
            InitialDirectory = initialDirectory;
            MultiSelect = multiSelect;
        }

        /// <summary>Initializes a new instance of the <see cref="DialogFileSettings"/> class with a single filter.</summary>
        /// <param name="title">Title of the dialog.</param>
        /// <param name="defaultFileName">File name initially proposed.</param>
        /// <param name="extension">Extension of the files offered.</param>
        /// <param name="description">Description of the files offered.</param>
        /// <param name="initialDirectory">Directory initially opened.</param>
        /// <param name="multiSelect">True if several files can be chosen.</param>
        public DialogFileSettings(string title, string defaultFileName, string extension, string description, string initialDirectory, bool multiSelect)
            : this(title, defaultFileName, extension, new[] { Tuple.Create(extension, description) }, initialDirectory, multiSelect)
        {
        }

        /// <summary>Gets the title of the dialog.</summary>
        public string Title { get; }

        /// <summary>Gets the file name initially proposed.</summary>
        public string DefaultFileName { get; }

        /// <summary>Gets the default extension of the files.</summary>
        public string DefaultExtension { get; }

        /// <summary>Gets the pairs of extension and description of the files offered.</summary>
        public Tuple<string, string>[] Filters { get; }

        /// <summary>Gets the directory initially opened.</summary>
        public string InitialDirectory { get; }

        /// <summary>Gets if several files can be chosen.</summary>
        public bool MultiSelect { get; }
    }
}
