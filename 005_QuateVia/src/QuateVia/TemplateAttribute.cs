/*
 * Attaches a Type to a field, kept in ValueType; only fields can carry it.
 */
using System;

namespace QuateVia {
    
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class TemplateAttribute : Attribute {

        public TemplateAttribute(Type type) {
            ValueType = type;
        }

        public Type ValueType { get; set; }
    }
}
