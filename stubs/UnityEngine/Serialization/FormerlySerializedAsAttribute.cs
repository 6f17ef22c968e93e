// Stand-in for UnityEngine.Serialization: src only names the namespace; FormerlySerializedAsAttribute (an earlier
// name of a serialized field) is its type.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}
