// Replacement for CS-Script, which is not served here: the error thrown when a script does not compile.
using System;

namespace csscript
{
    public class CompilerException : ApplicationException
    {
        public CompilerException(string message)
            : base(message)
        {
        }
    }
}
