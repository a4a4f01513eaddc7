/*
 * Marks methods as test functions tagged with a TestOkGroups value and finds them by reflection.
 * GetAllTestOkMethods scans a type's public methods for the attribute with the requested group.
 * GetAllTestOkFunctionNames and GetButtonsForAllTestOkCommands build on it to return the method
 * names or WPF buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;

namespace WELRORA.UtilsManaged
{
    [AttributeUsage(AttributeTargets.Method)]
#pragma warning disable CA1019 // Define accessors for attribute arguments
    public sealed class TestOkCallableFunctionAttribute : Attribute
#pragma warning restore CA1019 // Define accessors for attribute arguments
    {
        public TestOkGroups Group { get; private set; }

        public TestOkCallableFunctionAttribute(TestOkGroups group)
        {
            Group = group;
        }

        #region static

        public static Collection<MethodInfo> GetAllTestOkMethods(Type type, TestOkGroups group)
        {
            var result = new Collection<MethodInfo>();

            var methodInfos = type.GetMethods();
            foreach (var methodInfo in methodInfos)
            {
                // Type.GetMethods without flags returns public instance and static methods,
                // inherited ones included. The attribute is read with inherit false, so an
                // override must carry its own attribute.
                var attributes = methodInfo.GetCustomAttributes(typeof (TestOkCallableFunctionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    // AttributeUsage leaves AllowMultiple false, so at most one attribute is
                    // present and the first one is the only one.
                    var attr = attributes[0] as TestOkCallableFunctionAttribute;
                    if (attr?.Group == group)
                    {
                        result.Add(methodInfo);
                    }
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "'type' should be always be there in our cases.")]
        [SuppressMessage("Microsoft.Usage", "CA2208", MessageId = "0", Justification = "Clear enough.")]
        [SuppressMessage("Microsoft.Usage", "CA2208", MessageId = "1", Justification = "Clear enough.")]
        public static Collection<string> GetAllTestOkFunctionNames(Type type, TestOkGroups group)
        {
            var result = new Collection<string>();
            var methodInfos = GetAllTestOkMethods(type, group);
            foreach (var methodInfo in methodInfos)
            {
                result.Add(methodInfo.Name);
            }
            return result;
        }

        public static Collection<Button> GetButtonsForAllTestOkCommands(Type type, TestOkGroups group)
        {
            // Only the DSP group is accepted; any other group throws before any button is made.
            if (group != TestOkGroups.DSP)
            {
                throw new ArgumentException("group != TestOkGroups.DSP");
            }

            Collection<MethodInfo> cmds = GetAllTestOkMethods(type, group);
            var result = new Collection<Button>();

            foreach (MethodInfo cmd in cmds)
            {
                // Content shows the method name and Tag keeps the MethodInfo for whatever code
                // handles the click.
                var nb = new Button {Content = cmd.Name, Tag = cmd};
                result.Add(nb);
            }
            return result;
        }
        #endregion
    }
}
