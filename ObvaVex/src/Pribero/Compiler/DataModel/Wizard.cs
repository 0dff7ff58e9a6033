/*
 * Defines the XML shape of a setup wizard that XmlSerializer reads and writes: global settings,
 * pages laid out on a row and column grid, and the elements, buttons and actions placed on those
 * pages. A page keeps its text, parameter and image elements in one array. On read, each item's
 * element name (Text, Param or Image) picks its concrete type; on write, the runtime type picks
 * the element name. Element actions work the same way with Action and EndWizard. WizardElement
 * holds the grid placement that every element shares, and it uses Specified flags so that unset
 * coordinates are left out of the XML. Every member is a plain property over a field, with no
 * validation.
 */
namespace Pribero.Compiler.DataModel {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardGlobal {
        
        /// <summary>
        /// Stored as a byte, so the Version attribute text must be a whole number from 0 to 255, or
        /// deserialization fails.
        /// </summary>
        private byte versionField;
        
        private string startingPageField;
        
        private string wizardStatusField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StartingPage {
            get {
                return this.startingPageField;
            }
            set {
                this.startingPageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WizardStatus {
            get {
                return this.wizardStatusField;
            }
            set {
                this.wizardStatusField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardPage {
        
        /// <summary>
        /// Rows and Columns have no XML attribute, so XmlSerializer writes them as child elements
        /// named Rows and Columns.
        /// </summary>
        private WizardPageRows rowsField;
        
        private WizardPageColumns columnsField;
        
        private WizardElement[] elementsField;
        
        private WizardButton[] buttonsField;
        
        private string idField;
        
        private PageType typeField;
        
        private string titleField;
        
        private string descriptionField;
        
        private string backgroundField;
        
        public WizardPageRows Rows {
            get {
                return this.rowsField;
            }
            set {
                this.rowsField = value;
            }
        }
        
        public WizardPageColumns Columns {
            get {
                return this.columnsField;
            }
            set {
                this.columnsField = value;
            }
        }
        
        /// <summary>
        /// With no array wrapper, the items appear as repeated sibling elements directly under the
        /// page. The element name maps to the type: Text to WizardPageText, Param to
        /// WizardPageParam, Image to WizardImage. On write, an item whose runtime type is not one
        /// of these three, including a bare WizardElement, makes serialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Text", typeof(WizardPageText))]
        [System.Xml.Serialization.XmlElementAttribute("Param", typeof(WizardPageParam))]
        [System.Xml.Serialization.XmlElementAttribute("Image", typeof(WizardImage))]
        public WizardElement[] Elements {
            get {
                return this.elementsField;
            }
            set {
                this.elementsField = value;
            }
        }
        
        /// <summary>
        /// Buttons are written as repeated Button elements directly under the page, with no
        /// wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Button", typeof(WizardButton))]
        public WizardButton[] Buttons {
            get {
                return this.buttonsField;
            }
            set {
                this.buttonsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <summary>
        /// The attribute text must match a PageType member as XmlSerializer maps enum names, or
        /// reading the page fails.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PageType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Background {
            get {
                return this.backgroundField;
            }
            set {
                this.backgroundField = value;
            }
        }
    }
    
    /// <summary>
    /// Adds Title, Subtitle and Align attributes. The grid placement, visibility and actions come
    /// from WizardElement.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardPageText : WizardElement {
        
        private string titleField;
        
        private string subtitleField;
        
        private string alignField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Subtitle {
            get {
                return this.subtitleField;
            }
            set {
                this.subtitleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Align {
            get {
                return this.alignField;
            }
            set {
                this.alignField = value;
            }
        }
    }
    
    /// <summary>
    /// Parameter and Value are both kept as raw strings. No conversion or lookup of the value
    /// happens here.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardPageParam : WizardElement {
        
        private string parameterField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Parameter {
            get {
                return this.parameterField;
            }
            set {
                this.parameterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardAction {
        
        /// <summary>
        /// A nullable field, so the object can tell a Type that was never assigned apart from one
        /// set to the enum's default member.
        /// </summary>
        private System.Nullable<ActionType> typeField;
        
        private string valueField;
        
        private string paramField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public virtual ActionType Type {
            get {
                return this.typeField.GetValueOrDefault();
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Param {
            get {
                return this.paramField;
            }
            set {
                this.paramField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WizardElement {
        
        /// <summary>
        /// Action elements become WizardAction and EndWizard elements become WizardEndWizardAction.
        /// Both kinds are written as repeated siblings under the element, in array order.
        /// </summary>
        private WizardAction[] actionsField;
        
        private string visibilityField;
        
        /// <summary>
        /// Row, RowSpan, Column and ColumnSpan are bytes, so grid coordinates range from 0 to 255.
        /// </summary>
        private byte rowField;

        /// <summary>
        /// XmlSerializer's Specified pattern: the matching attribute is written only while this
        /// flag is true, and on read the flag becomes true only when the attribute was present.
        /// </summary>
        private bool rowFieldSpecified;

        private byte rowSpanField;

        private bool rowSpanFieldSpecified;

        private byte columnField;

        private bool columnFieldSpecified;

        private byte columnSpanField;

        private bool columnSpanFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("Action", typeof(WizardAction))]
        [System.Xml.Serialization.XmlElementAttribute("EndWizard", typeof(WizardEndWizardAction))]
        public WizardAction[] Actions {
            get {
                return this.actionsField;
            }
            set {
                this.actionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Visibility {
            get {
                return this.visibilityField;
            }
            set {
                this.visibilityField = value;
            }
        }
        
        /// <summary>
        /// Setting Row does not set RowSpecified; set both, or the attribute is dropped on write.
        /// For example, Row = 2 with RowSpecified false writes no Row attribute, and reading the
        /// XML back gives Row 0 with RowSpecified false.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Row {
            get {
                return this.rowField;
            }
            set {
                this.rowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowSpecified {
            get {
                return this.rowFieldSpecified;
            }
            set {
                this.rowFieldSpecified = value;
            }
        }
        
        /// <summary>
        /// Follows the same rule as Row: RowSpan, Column and ColumnSpan each reach the XML only
        /// when their own Specified flag is true.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte RowSpan {
            get {
                return this.rowSpanField;
            }
            set {
                this.rowSpanField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowSpanSpecified {
            get {
                return this.rowSpanFieldSpecified;
            }
            set {
                this.rowSpanFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Column {
            get {
                return this.columnField;
            }
            set {
                this.columnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnSpecified {
            get {
                return this.columnFieldSpecified;
            }
            set {
                this.columnFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte ColumnSpan {
            get {
                return this.columnSpanField;
            }
            set {
                this.columnSpanField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnSpanSpecified {
            get {
                return this.columnSpanFieldSpecified;
            }
            set {
                this.columnSpanFieldSpecified = value;
            }
        }
    }
}
