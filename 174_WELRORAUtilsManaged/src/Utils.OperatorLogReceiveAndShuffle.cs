using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        private static readonly Random ShuffleRandom = new Random();

        /// <summary>
        /// Logs a message shown to the operator (the counterpart of <see cref="OperatorLogSend(string)"/>).
        /// </summary>
        public static void OperatorLogReceive(string message)
        {
            Trace.WriteLine(Timestamp + " > Operator." + message);
        }

        /// <summary>
        /// Puts the items of <paramref name="list"/> in a random order, in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(IList<T> list)
        {
            lock (ShuffleRandom)
            {
                for (int i = list.Count - 1; i > 0; i--)
                {
                    int j = ShuffleRandom.Next(i + 1);
                    T item = list[i];
                    list[i] = list[j];
                    list[j] = item;
                }
            }
        }
    }
}
