using System;
using System.Runtime.Serialization;

namespace SFCModule.Utility
{
    /// <summary>
    /// 只允许反序列化调用者认可的类型
    /// </summary>
    sealed class TypeCheckBinder : SerializationBinder
    {
        private Func<Type, bool> m_isAllowed;

        public TypeCheckBinder(Func<Type, bool> isAllowed)
        {
            this.m_isAllowed = isAllowed;
        }

        /// <summary>
        /// Resolves the requested type and hands it to the check, an array as its element type,
        /// because the serialized lists carry arrays internally. A type the check refuses, or one
        /// that does not resolve (the check then sees null), aborts deserialization with
        /// SerializationException.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            Type checkType = (type != null && type.IsArray) ? type.GetElementType() : type;
            if (this.m_isAllowed(checkType))
                return type;
            throw new SerializationException("Unexpected type: " + typeName);
        }
    }
}
