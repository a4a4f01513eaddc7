/*
 * Adds a settable ParseString to an object that raises property-change notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELRORA.SharedClasses
{
    public interface IContainsParseString : INotifyPropertyChanged
    {
        string ParseString { get; set; }
    }
}
