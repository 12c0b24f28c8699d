// Stand-in for ClassTypeReference (TypeReferences): a serializable reference to a class type.
using System;
using UnityEngine;

namespace TypeReferences
{
    [Serializable]
    public sealed class ClassTypeReference
    {
        [SerializeField]
        string _classRef;

        public ClassTypeReference()
        {
        }

        public ClassTypeReference(Type type)
        {
            Type = type;
        }

        public Type Type
        {
            get { return string.IsNullOrEmpty(_classRef) ? null : Type.GetType(_classRef); }
            // Unlike the library's setter, which throws for a type that is not a class, this stub
            // stores any type, including interfaces and structs.
            set { _classRef = value == null ? "" : value.AssemblyQualifiedName; }
        }

        public static implicit operator Type(ClassTypeReference typeReference)
        {
            return typeReference == null ? null : typeReference.Type;
        }

        public static implicit operator ClassTypeReference(Type type)
        {
            return new ClassTypeReference(type);
        }

        public override string ToString()
        {
            Type t = Type;
            return t == null ? "(None)" : t.FullName;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ClassImplementsAttribute : Attribute
    {
        public ClassImplementsAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; private set; }
    }
}
