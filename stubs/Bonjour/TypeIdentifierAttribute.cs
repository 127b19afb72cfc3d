// Part of the Bonjour DNS-SD stand-in. The interop files in src/Bonjour name their type library
// with [TypeIdentifier]; inside namespace Bonjour that name binds to this plain attribute, so they
// build as ordinary types that BriraVo can use (COM type embedding exists only on Windows).
using System;

namespace Bonjour
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Class)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute(string scope, string identifier)
        {
        }
    }
}
