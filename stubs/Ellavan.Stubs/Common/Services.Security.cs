// Stand-in for Ellavan.Common.Services.Security: conversions between strings and SecureString.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ellavan.Common.Services.Security
{
    public static class SecureStringServices
    {
        public static SecureString StringToSecureString(string text)
        {
            var secure = new SecureString();
            foreach (char c in text ?? string.Empty) secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string SecureStringToString(SecureString secure)
        {
            if (secure == null) return null;
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
