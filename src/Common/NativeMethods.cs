/*
 * Exposes the Windows rpcrt4 UuidCreateSequential call, which fills a Guid and returns a status
 * code.
 */
using System;
using System.Runtime.InteropServices;

namespace TeltaLix.Common
{
    public static class NativeMethods
    {
        [DllImport("rpcrt4.dll", SetLastError = true)]
        public static extern int UuidCreateSequential(out Guid guid);
    }
}
