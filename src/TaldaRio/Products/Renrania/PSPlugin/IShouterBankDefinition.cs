/*
 * Contract for a shouter bank definition that exposes its string keys.
 */
using System.Collections.Generic;

namespace TaldaRio
{
	public interface IShouterBankDefinition
	{
		List<string> GetKeys();
	}
}
