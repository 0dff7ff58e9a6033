namespace Pribero.Compiler.DataModel {
    
    /// <summary>
    /// Unit system (zone) of the ISAI units of measure, by the index the device and the settings keep for it
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pribero.com/pco_os/isai/ixml")]
    public enum ISAI_UoMZoneIndexT {
    }
}
