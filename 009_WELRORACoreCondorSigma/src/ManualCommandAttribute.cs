using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.BaseClasses;

namespace WELRORA.CoreCondorSigma {
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class ManualCommandAttribute : Attribute {
    public ManualCommandAttribute(ManualCommandGroups group) {
      this.Group = group;
    }// Constructor

    public ManualCommandGroups Group { get; set; }

    /// <summary>
    /// Gets Method from attribute
    /// </summary>
    /// <param name="type">From object type</param>
    /// <param name="group">Group by which to filter methods</param>
    /// <returns>List of methods with custom attribute</returns>
    private static List<System.Reflection.MethodInfo> GetAllTestManualCommandMethods(Type type, ManualCommandGroups group) {

      List<System.Reflection.MethodInfo> methods = new List<System.Reflection.MethodInfo>();
      // GetMethods returns only public methods, including inherited ones, so private commands are
      // never found.
      foreach (System.Reflection.MethodInfo info in type.GetMethods()) {
        Object[] attributes = info.GetCustomAttributes(typeof(ManualCommandAttribute), false);
        // Only the first ManualCommand attribute is checked; the attribute usage allows one per
        // method anyway.
        if (attributes != null && attributes.Length > 0 && (attributes[0] as ManualCommandAttribute).Group == group) {
          methods.Add(info);
        }// if
      }// foreach

      return methods;
    }// method

    public static List<String> GetAllManualCommandFunctionNames(Type type, ManualCommandGroups group) {
      List<String> manualCommandFunctionNames = new List<string>();

      foreach (System.Reflection.MethodInfo methodInfo in GetAllTestManualCommandMethods(type, group)) {
        manualCommandFunctionNames.Add(methodInfo.Name);
      }

      return manualCommandFunctionNames;
    }

    /// <summary>
    /// Each button carries its MethodInfo in Tag, so a click handler can invoke the command later.
    /// </summary>
    public static List<Button> GetButtonsForAllManualCommands(Type type, ManualCommandGroups group) {
      List<System.Reflection.MethodInfo> allTestManualCommands = GetAllTestManualCommandMethods(type, group);
      List<Button> buttons = new List<Button>();

      foreach (System.Reflection.MethodInfo methodInfo in allTestManualCommands) {
        Button button = new Button() {
          Content = methodInfo.Name, // Button will have x test mode's name
          Tag = methodInfo, // so it can find it's test mode later on when the button is clicked
        };
        buttons.Add(button);
      }// Foreach

      return buttons;
    }

    public static void ExecuteManualCommand() {
    }


  }
}
