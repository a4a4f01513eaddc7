/*
 * Emits C# source text for a logging wrapper class named Decorated that derives from a given type
 * by its simple name and holds the wrapped instance. For every public method reflection reports on
 * that type, it writes a method that forwards the call, logs the call through Debug.WriteLine, and
 * returns any result. A forwarding Dispose is always added. The helpers turn reflected parameter
 * and return types into C# type names and argument lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Media;

namespace WELRORA.UtilsManaged
{
  /// <summary>
  /// Records an offset and a size on a field or property; the parameterless constructor leaves both
  /// at zero.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class MyFieldOffset : Attribute
  {
    public int Offset { get; private set; }
    public int Size { get; private set; }

    public MyFieldOffset()
    {
    }

    public MyFieldOffset(int offset, int size)
    {
      this.Offset = offset;
      this.Size = size;
    }
  }

  public static class UtilsReflectionGenerateLoggingDecorator
  {
    private const string spaces = "  ";

    /// <summary>
    /// Type names are written as Type.Name without namespace, so every namespace they need must
    /// come through the usings argument or namespaceString.
    /// </summary>
    public static string mkLogClone(System.Type type, string[] usings, string namespaceString)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("using System;");
      sb.AppendLine("using System.Diagnostics;");
      sb.AppendLine("using System.Reflection;");
      sb.AppendLine("using System.Drawing;");
      foreach (string ns in usings)
        sb.AppendLine(string.Format("using {0};", ns));
      sb.AppendLine();
      sb.AppendLine("namespace " + namespaceString + " {");
      sb.AppendFormat("public class Decorated : {0}", type.Name); sb.AppendLine(" {");
      sb.AppendLine(spaces + string.Format("{0} original;", type.Name));
      sb.AppendLine();
      sb.AppendLine(string.Format("public Decorated({0} original)", type.Name));
      sb.AppendLine("{");
      sb.AppendLine("  this.original = original;");
      sb.AppendLine("}");
      sb.AppendLine();
      // Generate methods
      foreach (MethodInfo method in type.GetMethods())
      {
        ParameterInfo[] parameters = method.GetParameters();
        sb.Append("public " + normalize(method.ReturnType));
        sb.Append(' ');
        sb.Append(method.Name);
        sb.Append('(');
        sb.Append(parameterListWithTypes(parameters));
        sb.AppendLine(")");
        sb.AppendLine("{");
        // Void methods call straight through; others keep the value in result so it can be
        // returned after logging.
        sb.Append(method.ReturnType == typeof(void) ? "  original." : "  var result = original.");
        sb.Append(method.Name);
        sb.Append('(');
        // By-reference arguments get the out prefix here so the forwarded call matches the emitted
        // signature.
        sb.Append(parameterListWithoutTypesWith_out_modifier(parameters));
        sb.AppendLine(");");
        sb.Append("  Debug.WriteLine(");
        // With no parameters the log is the running method's name, which is the same as the
        // wrapped method's name.
        if (parameters.Length == 0)
        {
          sb.Append("MethodBase.GetCurrentMethod().Name");
        }
        else
        {
          // Builds a format string such as "Add({0}, {1})" with the parameter names as arguments,
          // so Add(a, b) logs its argument values.
          sb.Append("string.Format(\"");
          sb.Append(method.Name);
          sb.Append('(');
          for (int i = 0; i < parameters.Length; i++)
          {
            sb.Append('{');
            sb.AppendFormat("{0}", i);
            sb.Append('}');
            if (i != parameters.Length - 1) sb.Append(", ");
          }
          sb.Append(")\", ");
          sb.Append(parameterListWithoutTypes(parameters));
          sb.Append(')');
        }
        sb.AppendLine(");");
        if (method.ReturnType != typeof(void)) sb.AppendLine("  return result;");
        sb.AppendLine("}");
        sb.AppendLine();
      }
      // Generate dispose methods
      string[] disposeSource = new string[] {
        string.Empty,
        "public void Dispose()",
        "{",
        " original.Dispose();",
        "}",
        string.Empty
      };
      // Dispose is emitted for every type, and forwards to original.Dispose().
      sb.AppendLine(string.Join(Environment.NewLine, disposeSource));
      sb.AppendLine("}");
      return sb.ToString();
    }

    private static string parameterListWithoutTypes(ParameterInfo[] parametersInfo)
    {
      List<string> list = new List<string>();
      foreach (ParameterInfo pi in parametersInfo)
      {
        list.Add(pi.Name);
      }
      return string.Join(", ", list.ToArray());
    }

    private static string parameterListWithoutTypesWith_out_modifier(ParameterInfo[] parametersInfo)
    {
      List<string> list = new List<string>();
      foreach (ParameterInfo pi in parametersInfo)
      {
        if (isOutParameter(pi.ParameterType))
          list.Add("out " + pi.Name);
        else
          list.Add(pi.Name);
      }
      return string.Join(", ", list.ToArray());
    }

    private static string parameterListWithTypes(ParameterInfo[] parametersInfo)
    {
      List<string> list = new List<string>();
      foreach (ParameterInfo pi in parametersInfo)
      {
        list.Add(normalize(pi.ParameterType) + " " + pi.Name);
      }
      return string.Join(", ", list.ToArray());
    }

    /// <summary>
    /// Maps reflected CLR names to C# keywords; Double, Byte, Byte[] and Void become double, byte,
    /// byte[] and void, and unlisted names such as Int32 pass through unchanged.
    /// </summary>
    private static string normalizeSimpleTypeName(string simpleTypeName)
    {
      switch (simpleTypeName)
      {
        case "Int16": return "short";
        case "UInt16": return "ushort";
        case "Boolean": return "bool";
        case "String": return "string";
        case "Double":
        case "Byte":
        case "Byte[]":
        case "Void":
          return simpleTypeName.ToLower();
        default: return simpleTypeName;
      }
    }

    private static bool isOutParameter(Type type)
    {
      // Reflection names every by-reference type, ref or out alike, with a trailing ampersand, so
      // both match here.
      return type.Name.EndsWith("&");
    }

    private static string normalize(Type type)
    {
      StringBuilder sb = new StringBuilder();
      if (isOutParameter(type))
      {
        // Strips the trailing ampersand so the element type name can be mapped, e.g. "Int16&"
        // becomes "out short".
        string noTilde = type.Name.Substring(0, type.Name.Length - 1);
        sb.Append("out ");
        sb.Append(normalizeSimpleTypeName(noTilde));
        return sb.ToString();
      }
      return normalizeSimpleTypeName(type.Name);
    }
  }
}
