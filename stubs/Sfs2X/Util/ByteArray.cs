// Stand-in for the SmartFox client API (Sfs2X): a byte buffer value (BYTE_ARRAY).
namespace Sfs2X.Util
{
	public class ByteArray
	{
		public ByteArray() : this(new byte[0]) { }

		public ByteArray(byte[] bytes)
		{
			Bytes = bytes ?? new byte[0];
		}

		public byte[] Bytes { get; set; }
		public int Length { get { return Bytes.Length; } }

		public override string ToString()
		{
			return "[" + string.Join(", ", Bytes) + "]";
		}
	}
}
