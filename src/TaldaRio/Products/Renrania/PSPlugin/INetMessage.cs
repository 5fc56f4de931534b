/*
 * Contract for messages converted to and from raw byte arrays.
 */
namespace TaldaRio
{
	public interface INetMessage
	{
		byte[] Serialize();
		void Deserialize( byte[] bytes );
	}
}
