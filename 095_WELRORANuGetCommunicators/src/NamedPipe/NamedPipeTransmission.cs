using System;
using System.IO.Pipes;

namespace WELRORA.NuGet.Communicators.NamedPipe
{
    /// <summary>
    /// Message mode exists only on Windows; elsewhere (Mono on Linux) pipes carry a byte stream.
    /// </summary>
    internal static class NamedPipeTransmission
    {
        internal static readonly PipeTransmissionMode Mode =
            Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;
    }
}
