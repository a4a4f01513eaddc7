/*
 * Helpers for turning enums into display text and back. EnumDescriptorTypeConverter and
 * CustomEnumTypeConverter read DescriptionAttribute from enum fields.
 * LocalizedDescriptionAttribute supplies that text from resources in the current UI culture.
 * EnumBindingSourceExtension lets XAML bind to all of an enum's values, and MyBitConverter wraps
 * Utils.string2bytes to fill a fixed-size array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace WELRORA.UtilsManaged
{
    #region Extensions
    public static class MyBitConverter
    {
        /// <summary>
        /// Returns a new zero-initialized array of exactly length bytes, which Utils.string2bytes
        /// fills starting at offset 0 of both array and string.
        /// </summary>
        public static byte[] GetBytes(string s, int length)
        {
            byte[] bytes = new byte[length];
            Utils.string2bytes(bytes, 0, length, s, 0);
            return bytes;
        }
    }
    #endregion

    #region Enum摫..
    public class EnumDescriptorTypeConverter : EnumConverter
    {
        public EnumDescriptorTypeConverter(Type type)
            : base(type)
        { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    string text = value.ToString();
                    // The field is found by the value's name, so values with no single named
                    // member, such as combined flags 'A, B' or an undefined number, fall through
                    // to the base converter.
                    FieldInfo fi = value.GetType().GetField(text);
                    if (fi != null)
                    {
                        DescriptionAttribute[] attrs = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        // Only the first DescriptionAttribute is used, and an empty one falls back
                        // to the member name.
                        if (attrs.Length == 0 || string.IsNullOrEmpty(attrs[0].Description))
                        {
                            return text;
                        }
                        else
                        {
                            return attrs[0].Description;
                        }
                    }
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly System.Resources.ResourceManager resourceManager;
        private readonly string resourceKey;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            this.resourceManager = new System.Resources.ResourceManager(resourceType);
            this.resourceKey = resourceKey;
        }

        public override string Description
        {
            get
            {
                // Looked up on every read, so the text follows the current UI culture; a missing
                // or blank entry for key 'Color_Red' shows as '[[Color_Red]]'.
                string description = resourceManager.GetString(resourceKey);
                if (!string.IsNullOrWhiteSpace(description))
                {
                    return description;
                }
                return $"[[{resourceKey}]]";
            }
        }
    }
    #endregion

    #region How to Make `System.ComponentModel.TypeConverterAttribute` compatible with localized Description
    public class EnumBindingSourceExtension : System.Windows.Markup.MarkupExtension
    {
        public Type EnumType { get; private set; }
        public EnumBindingSourceExtension(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException(nameof(enumType));

            if (!enumType.IsEnum)
                throw new ArgumentException("enumType must be of type Enum", enumType.Name);

            EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns an Array of every value of the enum, which an ItemsSource can bind to
            // directly.
            return Enum.GetValues(this.EnumType);
        }
    }

    // How to Localize Descriptions on Enums
    // http://www.codeproject.com/Articles/28628/How-to-Localize-Descriptions-on-Enums#ShortHowItWorks
    public class CustomEnumTypeConverter<T> : EnumConverter where T : struct
    {
        /// <summary>
        /// Static fields belong to each closed generic type, so every enum T has its own pair of
        /// maps.
        /// </summary>
        static readonly Dictionary<T, string> s_toString;
        static readonly Dictionary<string, T> s_toValue;
        static bool s_isInitialized;

        static CustomEnumTypeConverter()
        {
            s_toString = new Dictionary<T, string>();
            s_toValue = new Dictionary<string, T>();
        }

        public CustomEnumTypeConverter()
            : base(typeof(T))
        {
            // The maps are filled once, by the first instance; descriptions are captured in the UI
            // culture current at that moment and are not refreshed later.
            if (!s_isInitialized)
            {
                Initialize();
                s_isInitialized = true;
            }
        }

        protected void Initialize()
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                string name = GetDescription(value);
                s_toString[value] = name;
                // Two members with the same description share one key, so the later member wins in
                // the reverse lookup.
                s_toValue[name] = value;
            }
        }
        public static string GetDescription(T optionValue)
        {
            string value = optionValue.ToString();
            FieldInfo fieldInfo = typeof(T).GetField(value);

            if (fieldInfo == null)
            {
                // Reached for values with no matching named field, such as combined flags or
                // undefined numbers.
                return "<Undefined>";
            }

            if (Attribute.IsDefined(fieldInfo, typeof(DescriptionAttribute)))
            {
                // get description from attribute value. (localized)
                return ((DescriptionAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute))).Description;
            }
            return value;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // value must be a T because the cast runs before destinationType is checked; uncached
            // values and non-string targets go to EnumConverter.
            var t = (T)value;
            if (destinationType == typeof(string))
            {
                if (s_toString.ContainsKey(t)) return s_toString[t];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {

            if (value is string v)
            {
                if (!string.IsNullOrEmpty(v))
                {
                    // The lookup is exact and case-sensitive on the description text; anything
                    // else, such as a member name, goes to EnumConverter.
                    if (s_toValue.ContainsKey(v)) return s_toValue[v];
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
    #endregion
}
