// Stand-in for Beebyte Obfuscator's attributes (Beebyte.Obfuscator): markers only, they change nothing at run time.
using System;

namespace Beebyte.Obfuscator
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class SkipRenameAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class SkipAttribute : Attribute { }
}
