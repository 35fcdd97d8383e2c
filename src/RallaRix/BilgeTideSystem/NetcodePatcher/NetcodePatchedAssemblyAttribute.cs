/*
 * Declares an empty attribute that can be applied only at module level.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace RallaRix.BilgeTideSystem.NetcodePatcher
{
    [AttributeUsage(AttributeTargets.Module)]
    internal class NetcodePatchedAssemblyAttribute : Attribute
    {
    }
}
