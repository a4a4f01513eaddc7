using System.Windows;
using System.Windows.Markup;
