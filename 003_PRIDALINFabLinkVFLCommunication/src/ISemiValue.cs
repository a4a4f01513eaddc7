using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Enumeration for SEMI variable format codes.
    /// </summary>
    [DataContract]
    [ComVisible(true)]
    [Guid("AE8C8789-1659-42BF-9842-0566706502BA")]
    public enum SemiType
    {
        /// <summary>
        /// Member order fixes each numeric value, and COM clients may store those numbers, so
        /// append new members at the end only.
        /// </summary>
        [EnumMember]
        BOOLEAN,
        [EnumMember]
        B,
        [EnumMember]
        U1,
        [EnumMember]
        U2,
        [EnumMember]
        U4,
        [EnumMember]
        U8,
        [EnumMember]
        I1,
        [EnumMember]
        I2,
        [EnumMember]
        I4,
        [EnumMember]
        I8,
        [EnumMember]
        F4,
        [EnumMember]
        F8,
        /// <summary>
        /// A carries ASCII text, set through SetValueA.
        /// </summary>
        [EnumMember]
        A,
        /// <summary>
        /// L is a list whose items are further SemiValues rather than a single scalar.
        /// </summary>
        [EnumMember]
        L,

        // Names of the same formats in newer FabLink versions.
        ASCII = A,
        Boolean = BOOLEAN,
    }

    /// <summary>
    /// Abstract VariableValue for COM use only.
    /// </summary>
    [ComVisible(true)]
    [Guid("B34D5E77-0320-4212-8DB7-035602422533")]
    public interface ISemiValue
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        SemiType Type { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        object Value { get; set; }

        /// <summary>
        /// Sets the SemiValue as BOOLEAN.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueBoolean(bool value);

        /// <summary>
        /// Sets the SemiValue as B.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueBinary(byte[] value);

        /// <summary>
        /// Sets the SemiValue as U1.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueU1(byte value);

        /// <summary>
        /// Sets the SemiValue as U2.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueU2(ushort value);

        /// <summary>
        /// Sets the SemiValue as U4.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueU4(uint value);

        /// <summary>
        /// Sets the SemiValue as U8.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueU8(ulong value);

        /// <summary>
        /// Sets the SemiValue as I1.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueI1(sbyte value);

        /// <summary>
        /// Sets the SemiValue as I2.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueI2(short value);

        /// <summary>
        /// Sets the SemiValue as I4.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueI4(int value);

        /// <summary>
        /// Sets the SemiValue as I8.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueI8(long value);

        /// <summary>
        /// Sets the SemiValue as F4.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueF4(float value);

        /// <summary>
        /// Sets the SemiValue as F8.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueF8(double value);

        /// <summary>
        /// Sets the SemiVariable as A.
        /// </summary>
        /// <param name="value">The value to set.</param>
        void SetValueA(string value);

        /// <summary>
        /// Gets the byte array as string.
        /// </summary>
        /// <returns></returns>
        string GetByteArrayAsString();
    }
}
