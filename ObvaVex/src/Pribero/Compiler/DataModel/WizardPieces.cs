namespace Pribero.Compiler.DataModel {
    using System.Xml.Serialization;

    /// <summary>
    /// Layout of a wizard page.
    /// </summary>
    public enum PageType {
        List,
        Detail,
    }

    /// <summary>
    /// What a wizard action does.
    /// </summary>
    public enum ActionType {
        Write,
        Parameter,
        Configuration,
        ApplyConfiguration,
        SaveConfiguration,
        Export,
        ViewPage,
        Doc,
        Browser,
        EndWizard,
    }

    /// <summary>
    /// Grid rows of a wizard page.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardPageRows {
    }

    /// <summary>
    /// Grid columns of a wizard page.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardPageColumns {
    }

    /// <summary>
    /// Button of a wizard page.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardButton : WizardElement {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Text { get; set; }
    }

    /// <summary>
    /// Image of a wizard page (path relative to the wizard folder).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardImage : WizardElement {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Path { get; set; }
    }

    /// <summary>
    /// Action that ends the wizard (type <see cref="ActionType.EndWizard"/>).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardEndWizardAction : WizardAction {
        public WizardEndWizardAction() {
            this.Type = ActionType.EndWizard;
        }
    }

    /// <summary>
    /// File item of the extension table of an ISAI project: name and description of a variable.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pribero.com/pco_os/isai/ixml")]
    public class ISAI_ExtFileItemT {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string varId { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string n { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string d { get; set; }
    }
}
