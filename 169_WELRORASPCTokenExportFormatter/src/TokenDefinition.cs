/*
 * Holds a list of token definitions keyed by their Variable value and converts it to and from XML
 * as one TokenDefinition element with a Token child per entry. Add and Remove keep the list in
 * memory. ReadXml replaces the whole list and hands each Token element to Token.ReadXml, stopping
 * at the closing or empty TokenDefinition element. WriteXml mirrors this by letting each token
 * write itself inside the outer element.
 */
using System.Collections.Generic;

using System.Xml.Schema;
using System.Xml.Serialization;

namespace WELRORA.SPCTokenExportFormatter
{
	/// <summary>
	/// トークン定義のXML情報を表すクラス
	/// </summary>
    public class TokenDefinition : IXmlSerializable
    {
		/// <summary>
		/// トークン定義情報
		/// </summary>
        private List<Token> TokenDefinitionList { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
        public TokenDefinition()
        {
            this.TokenDefinitionList = new List<Token>();
        }

		/// <summary>
		/// トークン追加
		/// </summary>
        public void Add(
			string name,
			string variable,
			string group,
			string format,
			string exportnotnull,
			string exportnull = null)
        {
            // Variable acts as the unique key, so the first definition wins: Add("A","x",…)
            // followed by Add("B","x",…) leaves only the token named A, with no error raised.
            bool exsist = this.TokenDefinitionList.Exists(t => t.Variable == variable);
            if (exsist == false)
            {
                // リストに追加する
                this.TokenDefinitionList.Add(
					new Token()
					{
						Name = name,
						Variable = variable,
						Group = group,
						Format = format,
						ExportValueTextNotNull = exportnotnull,
						ExportValueTextNull = exportnull
					});
            }
        }

		/// <summary>
		/// トークン削除
		/// </summary>
        public void Remove(string variable)
        {
            // Removes every token with this variable; an unknown variable leaves the list
            // unchanged.
            this.TokenDefinitionList.RemoveAll(t => t.Variable == variable);
        }

		#region IXmlSerializable メンバ

        public XmlSchema GetSchema () { return null; }

		/// <summary>
		/// XMLファイルの読み込み
		/// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // A new list makes reading replace earlier contents instead of appending to them.
            this.TokenDefinitionList = new List<Token>(); // リストをクリアする
            // An empty <TokenDefinition/> has no end tag, so returning here keeps the loop below
            // from reading on past it into following nodes.
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "TokenDefinition" && reader.IsEmptyElement)
            {
                return;
            }
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "TokenDefinition":
                                // Handles a reader positioned before the root element, where the
                                // start tag is only met inside the loop.
                                if (reader.IsEmptyElement)
                                {
                                    return;
                                }
                                break;
                            case "Token":   // トークン１件分
                                Token token = new Token();
								// トークンを読み込む
                                token.ReadXml(reader);
                                // リストに追加する
								this.TokenDefinitionList.Add(token);
								break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        // Only the outer end tag stops reading; end tags of Token or other
                        // elements fall through and the loop continues.
                        if (reader.Name == "TokenDefinition")   // トークン定義
                        {
							// 終了する
							return;
                        }
                        break;
                }
            }
        }

		/// <summary>
		/// XMLファイルの書き込み
		/// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The element name is taken from the runtime type, which is TokenDefinition for this
            // class.
            writer.WriteStartElement(this.GetType().Name);
            if (this.TokenDefinitionList != null)
            {
                foreach (var token in this.TokenDefinitionList)
                {
                    token.WriteXml(writer);
                }
            }
            writer.WriteEndElement();
        }
		#endregion
    }
}
