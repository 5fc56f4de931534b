// Stand-in for the SmartFox client API (Sfs2X): SFSObject, a typed key/value container (each value kept with its SFSDataType).
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	public class SFSObject : ISFSObject
	{
		readonly Dictionary<string, SFSDataWrapper> data = new Dictionary<string, SFSDataWrapper>();

		public static SFSObject NewInstance()
		{
			return new SFSObject();
		}

		// Absent key: the type's default (null for references); a value stored as another type: InvalidCastException.
		T Get<T>(string key)
		{
			SFSDataWrapper w;
			return data.TryGetValue(key, out w) ? (T)w.Data : default(T);
		}

		public bool IsNull(string key)
		{
			SFSDataWrapper w;
			return !data.TryGetValue(key, out w) || w.Data == null;
		}

		public bool ContainsKey(string key) { return data.ContainsKey(key); }
		public void RemoveElement(string key) { data.Remove(key); }
		public string[] GetKeys() { return data.Keys.ToArray(); }
		public int Size() { return data.Count; }
		public string GetDump() { return GetDump(true); }
		public string GetDump(bool format) { return SFSDump.Dump(data.Select(kv => new KeyValuePair<string, SFSDataWrapper>(kv.Key, kv.Value)), format, 0, false); }
		public override string ToString() { return GetDump(false); }

		public SFSDataWrapper GetData(string key)
		{
			SFSDataWrapper w;
			return data.TryGetValue(key, out w) ? w : null;
		}

		public bool GetBool(string key) { return Get<bool>(key); }
		public byte GetByte(string key) { return Get<byte>(key); }
		public short GetShort(string key) { return Get<short>(key); }
		public int GetInt(string key) { return Get<int>(key); }
		public long GetLong(string key) { return Get<long>(key); }
		public float GetFloat(string key) { return Get<float>(key); }
		public double GetDouble(string key) { return Get<double>(key); }
		public string GetUtfString(string key) { return Get<string>(key); }
		public string GetText(string key) { return Get<string>(key); }
		public bool[] GetBoolArray(string key) { return Get<bool[]>(key); }
		public ByteArray GetByteArray(string key) { return Get<ByteArray>(key); }
		public short[] GetShortArray(string key) { return Get<short[]>(key); }
		public int[] GetIntArray(string key) { return Get<int[]>(key); }
		public long[] GetLongArray(string key) { return Get<long[]>(key); }
		public float[] GetFloatArray(string key) { return Get<float[]>(key); }
		public double[] GetDoubleArray(string key) { return Get<double[]>(key); }
		public string[] GetUtfStringArray(string key) { return Get<string[]>(key); }
		public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
		public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }

		public void Put(string key, SFSDataWrapper val) { data[key] = val; }
		void Put(string key, SFSDataType type, object val) { data[key] = new SFSDataWrapper(val == null ? SFSDataType.NULL : type, val); }
		public void PutNull(string key) { Put(key, SFSDataType.NULL, null); }
		public void PutBool(string key, bool val) { Put(key, SFSDataType.BOOL, val); }
		public void PutByte(string key, byte val) { Put(key, SFSDataType.BYTE, val); }
		public void PutShort(string key, short val) { Put(key, SFSDataType.SHORT, val); }
		public void PutInt(string key, int val) { Put(key, SFSDataType.INT, val); }
		public void PutLong(string key, long val) { Put(key, SFSDataType.LONG, val); }
		public void PutFloat(string key, float val) { Put(key, SFSDataType.FLOAT, val); }
		public void PutDouble(string key, double val) { Put(key, SFSDataType.DOUBLE, val); }
		public void PutUtfString(string key, string val) { Put(key, SFSDataType.UTF_STRING, val); }
		public void PutText(string key, string val) { Put(key, SFSDataType.TEXT, val); }
		public void PutBoolArray(string key, bool[] val) { Put(key, SFSDataType.BOOL_ARRAY, val); }
		public void PutByteArray(string key, ByteArray val) { Put(key, SFSDataType.BYTE_ARRAY, val); }
		public void PutShortArray(string key, short[] val) { Put(key, SFSDataType.SHORT_ARRAY, val); }
		public void PutIntArray(string key, int[] val) { Put(key, SFSDataType.INT_ARRAY, val); }
		public void PutLongArray(string key, long[] val) { Put(key, SFSDataType.LONG_ARRAY, val); }
		public void PutFloatArray(string key, float[] val) { Put(key, SFSDataType.FLOAT_ARRAY, val); }
		public void PutDoubleArray(string key, double[] val) { Put(key, SFSDataType.DOUBLE_ARRAY, val); }
		public void PutUtfStringArray(string key, string[] val) { Put(key, SFSDataType.UTF_STRING_ARRAY, val); }
		public void PutSFSArray(string key, ISFSArray val) { Put(key, SFSDataType.SFS_ARRAY, val); }
		public void PutSFSObject(string key, ISFSObject val) { Put(key, SFSDataType.SFS_OBJECT, val); }
	}

	public class SFSObjectLite : SFSObject
	{
		public static new SFSObjectLite NewInstance()
		{
			return new SFSObjectLite();
		}
	}
}
