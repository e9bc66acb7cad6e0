// Stand-in for the NaughtyAttributes inspector plug-in: src/ names its namespace and uses none of
// its attributes, so this holds one marker.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }
}
