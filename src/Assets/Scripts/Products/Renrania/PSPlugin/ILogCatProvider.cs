/*
 * Contract that supplies a category enum type and whether each category is enabled by default.
 */
using System;


namespace TaldaRio
{
	public interface ILogCatProvider
	{
		Type GetCategories();
		bool IsDefaultEnabled( Enum category );
	}
}
