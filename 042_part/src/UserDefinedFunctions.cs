/*
 * Two SQL CLR scalar functions decode varbinary bytes as UTF-8 text. One returns that text as a
 * SQL string. The other writes it back to UTF-8 bytes and wraps them as SqlXml; both return SQL
 * NULL for NULL input.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using Microsoft.SqlServer.Server;

public class UserDefinedFunctions {
    [Microsoft.SqlServer.Server.SqlFunction]
    public static SqlString VarBinaryToSqlString(SqlBinary binfield) {
        UTF8Encoding encoding = new UTF8Encoding(true);

        // Casting a null SqlBinary throws SqlNullValueException, so SQL NULL input is returned as null first.
        if (binfield.IsNull) return SqlString.Null;
        byte[] bFile = (byte[])binfield;
        String FileContent = encoding.GetString(bFile);

        SqlString ssField = new SqlString(FileContent);

        return ssField;
    }

    [Microsoft.SqlServer.Server.SqlFunction]
    public static SqlXml VarBinaryToXml(SqlBinary binfield) {
        UTF8Encoding encoding = new UTF8Encoding(true);
        // Same NULL guard as above, before the cast.
        if (binfield.IsNull) return SqlXml.Null;

        byte[] bFile = (byte[])binfield;
        String FileContent = encoding.GetString(bFile);

        // The text is stored as UTF-8 bytes, so a declaration naming utf-16 would contradict them.
        // The replace hits every case-sensitive match anywhere in the text, so "UTF-16" is left
        // unchanged.
        MemoryStream stream = new MemoryStream(encoding.GetBytes(FileContent.Replace("utf-16", "utf-8")));
        SqlXml xfieldstream = new SqlXml(stream);

        return xfieldstream;
    }
}
