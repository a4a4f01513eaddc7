/*
 * Checks the two SQL CLR functions that decode varbinary as text and as XML. The stored bytes are
 * UTF-8 although their declaration says utf-16: the text comes back verbatim, declaration
 * included, and the XML reader still reads "Größe" correctly. SqlBinary.Null gives a null result
 * from both.
 */
using System.Data.SqlTypes;
using System.Text;
using System.Xml;
using Xunit;

public class UserDefinedFunctionsTests
{
    [Fact]
    public void VarBinaryIsDecodedAsTextAndAsXmlDeclaredUtf8()
    {
        // The non-ASCII "ö" and "ß" would show a wrong decoding, and the utf-16 declaration
        // disagrees with the actual UTF-8 bytes.
        byte[] stored = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-16\"?><a>Größe</a>");

        SqlString text = UserDefinedFunctions.VarBinaryToSqlString(new SqlBinary(stored));
        Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-16\"?><a>Größe</a>", text.Value);

        SqlXml xml = UserDefinedFunctions.VarBinaryToXml(new SqlBinary(stored));
        using (XmlReader reader = xml.CreateReader())
        {
            Assert.True(reader.ReadToFollowing("a"));
            // Reading the text correctly means the bytes were decoded as UTF-8, not as the
            // declared encoding.
            Assert.Equal("Größe", reader.ReadElementContentAsString());
        }
    }

    [Fact]
    public void SqlNullIsReturnedAsNullTextAndNullXml()
    {
        Assert.True(UserDefinedFunctions.VarBinaryToSqlString(SqlBinary.Null).IsNull);
        Assert.True(UserDefinedFunctions.VarBinaryToXml(SqlBinary.Null).IsNull);
    }
}
