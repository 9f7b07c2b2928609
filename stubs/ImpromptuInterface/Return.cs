// Replacement for ImpromptuInterface, which is not served here: helper that types a lambda as a delegate.
using System;

namespace ImpromptuInterface.Dynamic
{
    public static class Return<TR>
    {
        public static Func<TArg, TR> Arguments<TArg>(Func<TArg, TR> del)
        {
            return del;
        }
    }
}
