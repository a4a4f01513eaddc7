using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The name of the member the expression reads, e.g. MemberName(() => Port) gives "Port".
        /// </summary>
        public static string MemberName<T>(Expression<Func<T>> memberExpression)
        {
            Expression body = memberExpression.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return body is MemberExpression member ? member.Member.Name : body.ToString();
        }

        /// <summary>
        /// The addresses of this computer in the family, to listen on; null when it has none.
        /// </summary>
        public static List<string> GetPossibleIPAddresses(AddressFamily addressFamily)
        {
            var addresses = Dns.GetHostAddresses(Dns.GetHostName())
                .Where(a => a.AddressFamily == addressFamily)
                .Select(a => a.ToString())
                .ToList();
            return addresses.Count == 0 ? null : addresses;
        }

        /// <summary>
        /// The first length bytes in hex with their ASCII text, 16 per line.
        /// </summary>
        public static string byteArray2aWithAscii(byte[] ba, int length)
        {
            return WELRORA.NuGet.BinaryUtilities.UtilsDataConversion.ByteArray2AWithAscii(ba, length, 16);
        }

        /// <summary>
        /// The name of the program (the entry assembly).
        /// </summary>
        public static string GetEntryAssemblyName()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name;
        }

        /// <summary>
        /// The version of the program (the entry assembly).
        /// </summary>
        public static string GetEntryAssemblyVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version.ToString();
        }
    }
}
