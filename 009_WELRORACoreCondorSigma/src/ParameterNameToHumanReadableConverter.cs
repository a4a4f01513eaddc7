using System.Text;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Turns a parameter or enum name such as "EepromAssignedToTesterConfiguration" into words
    /// ("Eeprom assigned to tester configuration") for progress and log messages.
    /// </summary>
    internal static class ParameterNameToHumanReadableConverter
    {
        /// <param name="keepCapitals">false: the words after the first are written in lower case.</param>
        public static string Convert(string parameterName, bool keepCapitals)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                return parameterName;
            }

            var sb = new StringBuilder(parameterName.Length + 8);
            for (int i = 0; i < parameterName.Length; i++)
            {
                char c = parameterName[i];
                if (c == '_')
                {
                    sb.Append(' ');
                    continue;
                }

                bool startsWord = i > 0 && char.IsUpper(c) &&
                                  (char.IsLower(parameterName[i - 1]) || (i + 1 < parameterName.Length && char.IsLower(parameterName[i + 1]) && char.IsUpper(parameterName[i - 1])));
                if (startsWord && sb.Length > 0 && sb[sb.Length - 1] != ' ')
                {
                    sb.Append(' ');
                }

                sb.Append(startsWord && !keepCapitals ? char.ToLowerInvariant(c) : c);
            }

            return sb.ToString();
        }
    }
}
