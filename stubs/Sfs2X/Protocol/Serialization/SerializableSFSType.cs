// Stand-in for the SmartFox client API (Sfs2X): marker interface of classes serialisable into SFS objects.
namespace Sfs2X.Protocol.Serialization
{
	public interface SerializableSFSType
	{
	}
}
