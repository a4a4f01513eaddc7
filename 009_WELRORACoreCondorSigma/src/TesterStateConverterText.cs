/*
 * Builds the tester status tooltip from a flags value, with one line for each set flag in a fixed
 * order. An exact Ok value gets its own single text instead.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Declares the conversion from TesterState to string for the binding system.
    /// </summary>
    [ValueConversion(typeof(TesterState), typeof(string))]
    class TesterStateConverterText : TesterStateConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value leaves the target's current text unchanged.
                return Binding.DoNothing;
            }

            TesterState testerState = (TesterState)value;
            // Only the exact Ok value takes this path; a value that combines Ok with other bits
            // goes through the flag checks below.
            if (testerState == TesterState.Ok)
            {
                return Resources.Tester_ToolTip_Ok;
            }

            // Each set flag adds its text, and a line break goes before every text except the
            // first. For example, NotProgrammed together with MustBeHomed gives two lines: the
            // not-programmed text, then the must-be-homed text.
            StringBuilder result = new StringBuilder();

            if ((testerState & TesterState.CommunicationErrorNoChannel) == TesterState.CommunicationErrorNoChannel)
            {
                if (result.Length > 0)
                {
                    result.AppendLine();
                }

                result.Append(Resources.Tester_ToolTip_disconnected);
            }

            if ((testerState & TesterState.NotProgrammed) == TesterState.NotProgrammed)
            {
                if (result.Length > 0)
                {
                    result.AppendLine();
                }

                result.Append(Resources.Tester_ToolTip_not_yet_programmed);
            }

            if ((testerState & TesterState.Aborted) == TesterState.Aborted)
            {
                if (result.Length > 0)
                {
                    result.AppendLine();
                }

                result.Append(Resources.Tester_ToolTip_aborted);
            }

            if ((testerState & TesterState.ConfigurationInvalid) == TesterState.ConfigurationInvalid)
            {
                if (result.Length > 0)
                {
                    result.AppendLine();
                }

                result.Append(Resources.Tester_ToolTip_configuration_invalid);
            }

            if ((testerState & TesterState.OneOrMoreAxesNotReferenced) == TesterState.OneOrMoreAxesNotReferenced)
            {
                if (result.Length > 0)
                {
                    result.AppendLine();
                }

                result.Append(Resources.Tester_ToolTip_one_or_more_axes_not_referenced);
            }

            if ((testerState & TesterState.MustBeHomed) == TesterState.MustBeHomed)
            {
                if (result.Length > 0)
                {
                    result.AppendLine();
                }

                result.Append(Resources.Tester_ToolTip_must_be_homed);
            }

            // This flag is listed last here, whereas the brush converter checks it second. Its
            // text is a literal, not a resource string.
            if ((testerState & TesterState.CommunicationErrorNoDataFromDsp) == TesterState.CommunicationErrorNoDataFromDsp)
            {
                if (result.Length > 0)
                {
                    // AppendLine with an empty string adds only the line terminator, like the
                    // parameterless calls above.
                    result.AppendLine("");
                }

                result.Append("Not receiving data from Sigma");
            }

            // A non-Ok value with none of these flags set yields an empty string.
            return result.ToString();
        }
    }
}
