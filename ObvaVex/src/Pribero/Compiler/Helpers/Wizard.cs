namespace Pribero.Compiler.Helpers
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using Pribero.Compiler.DataModel;

    /// <summary>
    /// Setup wizard of a product (wizard.xml): global settings and pages
    /// </summary>
    [XmlRoot("Wizard")]
    public class Wizard
    {
        public WizardGlobal Global { get; set; }

        [XmlElement("Page")]
        public WizardPage[] Pages { get; set; } = new WizardPage[0];
    }

    /// <summary>
    /// Reads wizard files
    /// </summary>
    public static class WizardHelper
    {
        /// <summary>
        /// Reads the wizard file and checks that its pages have distinct ids and that the starting page and the
        /// pages actions open exist
        /// </summary>
        /// <returns>The error (null when valid) and the wizard (null when the file is missing or not valid)</returns>
        public static (string Error, Wizard Wizard) LoadAndValidate(string path)
        {
            if (!File.Exists(path))
            {
                return (null, null);
            }

            Wizard wizard;
            try
            {
                using var stream = File.OpenRead(path);
                wizard = (Wizard)new XmlSerializer(typeof(Wizard)).Deserialize(stream);
            }
            catch (InvalidOperationException ex)
            {
                return ($"Wizard file not valid: {ex.InnerException?.Message ?? ex.Message}", null);
            }

            var ids = wizard.Pages.Select(p => p.ID).ToList();
            string error = ids.GroupBy(id => id).Where(g => g.Count() > 1).Select(g => $"Page {g.Key} defined more than once").FirstOrDefault()
                ?? (string.IsNullOrEmpty(wizard.Global?.StartingPage) || ids.Contains(wizard.Global.StartingPage) ? null : $"Starting page {wizard.Global.StartingPage} not found")
                ?? wizard.Pages.SelectMany(p => (p.Elements ?? new WizardElement[0]).Concat(p.Buttons ?? new WizardElement[0]))
                               .SelectMany(e => e.Actions ?? new WizardAction[0])
                               .Where(a => a.Type == ActionType.ViewPage && !ids.Contains(a.Value))
                               .Select(a => $"Page {a.Value} not found").FirstOrDefault();
            return error == null ? (null, wizard) : (error, null);
        }
    }
}
