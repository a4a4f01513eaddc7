namespace Alraro.Talranix.SecsLib.Data.Transaction
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/secslib/data/transaction")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://vendor.example/secslib/data/transaction", IsNullable=false)]
    public enum TransactionState
    {
        SecondaryCreated,

        PrimarySending,

        PrimarySent,

        SecondarySending,

        SecondarySent,

        Completed,
    }
}
