// Stand-in for the SmartFox client API (Sfs2X): the typed value kinds of SFSObject/SFSArray and the wrapper holding one value.
namespace Sfs2X.Entities.Data
{
	public enum SFSDataType
	{
		NULL, BOOL, BYTE, SHORT, INT, LONG, FLOAT, DOUBLE, UTF_STRING,
		BOOL_ARRAY, BYTE_ARRAY, SHORT_ARRAY, INT_ARRAY, LONG_ARRAY, FLOAT_ARRAY, DOUBLE_ARRAY, UTF_STRING_ARRAY,
		SFS_ARRAY, SFS_OBJECT, TEXT, CLASS
	}

	public class SFSDataWrapper
	{
		public SFSDataWrapper(int type, object data)
		{
			Type = type;
			Data = data;
		}

		public SFSDataWrapper(SFSDataType type, object data) : this((int)type, data) { }

		public int Type { get; private set; }
		public object Data { get; private set; }
	}
}
