/*
 * Stand-in for the Candlelight Property Backing Field plug-in: the attribute that ties a
 * serialized field to the property named in it (in the editor, optionally drawn with another
 * property attribute such as Range). It only holds its arguments here.
 */
using System;

namespace Candlelight
{
	[AttributeUsage(AttributeTargets.Field)]
	public class PropertyBackingFieldAttribute : Attribute
	{
		public string PropertyName { get; private set; }
		public Type OverrideAttributeType { get; private set; }
		public object[] OverrideAttributeArgs { get; private set; }

		public PropertyBackingFieldAttribute(string propertyName)
		{
			PropertyName = propertyName;
		}

		public PropertyBackingFieldAttribute(string propertyName, Type overrideAttributeType, params object[] overrideAttributeArgs)
		{
			PropertyName = propertyName;
			OverrideAttributeType = overrideAttributeType;
			OverrideAttributeArgs = overrideAttributeArgs;
		}
	}
}
