namespace Pribero.Compiler.DataModel {
    using System.Xml.Serialization;

    /// <summary>
    /// Unit of measure of an ISAI variable (the numeric value is the one the device and the saved logs carry)
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pribero.com/pco_os/isai/ixml")]
    public enum ISAI_VarUoMT : ulong {
        
        /// <summary>Dimensionless</summary>
        [System.Xml.Serialization.XmlEnumAttribute("adim")]
        ISAI_VarUoM_adim = 0,
        
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        ISAI_VarUoMT_1 = 1,
    }
}
