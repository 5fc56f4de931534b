using System;

namespace TaldaRio
{
	// Marks a field of a Hashable: its key in the hash, its default value and the property that exposes it.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class HashableFieldAttribute : Attribute
	{
		public string Name { get; private set; }
		public object Default { get; private set; }
		public string Property { get; private set; }

		public HashableFieldAttribute(string name, object defaultValue, string property = null)
		{
			Name = name;
			Default = defaultValue;
			Property = property;
		}
	}
}
