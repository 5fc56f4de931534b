using System;

namespace TaldaRio
{
	// Name under which a Hashable (a settings group) is stored and sent.
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public class NameAttribute : Attribute
	{
		public string Name { get; private set; }

		public NameAttribute(string name)
		{
			Name = name;
		}
	}
}
