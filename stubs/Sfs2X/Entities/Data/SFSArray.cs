// Stand-in for the SmartFox client API (Sfs2X): SFSArray, a typed list (each element kept with its SFSDataType).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	public class SFSArray : ISFSArray
	{
		readonly List<SFSDataWrapper> data = new List<SFSDataWrapper>();

		public static SFSArray NewInstance()
		{
			return new SFSArray();
		}

		// Index out of range: ArgumentOutOfRangeException; an element stored as another type: InvalidCastException.
		T Get<T>(int index) { return (T)data[index].Data; }

		public int Count { get { return data.Count; } }
		public int Size() { return data.Count; }
		public bool Contains(object obj) { return data.Any(w => Equals(w.Data, obj)); }
		public bool IsNull(int index) { return index >= data.Count || data[index].Data == null; }
		public object GetElementAt(int index) { return data[index].Data; }
		public SFSDataWrapper GetWrappedElementAt(int index) { return data[index]; }

		public object RemoveElementAt(int index)
		{
			object val = data[index].Data;
			data.RemoveAt(index);
			return val;
		}

		public IEnumerator GetEnumerator() { return data.Select(w => w.Data).GetEnumerator(); }
		public string GetDump() { return GetDump(true); }
		public string GetDump(bool format) { return SFSDump.Dump(data.Select(w => new KeyValuePair<string, SFSDataWrapper>(null, w)), format, 0, true); }
		public override string ToString() { return GetDump(false); }

		public bool GetBool(int index) { return Get<bool>(index); }
		public byte GetByte(int index) { return Get<byte>(index); }
		public short GetShort(int index) { return Get<short>(index); }
		public int GetInt(int index) { return Get<int>(index); }
		public long GetLong(int index) { return Get<long>(index); }
		public float GetFloat(int index) { return Get<float>(index); }
		public double GetDouble(int index) { return Get<double>(index); }
		public string GetUtfString(int index) { return Get<string>(index); }
		public string GetText(int index) { return Get<string>(index); }
		public bool[] GetBoolArray(int index) { return Get<bool[]>(index); }
		public ByteArray GetByteArray(int index) { return Get<ByteArray>(index); }
		public short[] GetShortArray(int index) { return Get<short[]>(index); }
		public int[] GetIntArray(int index) { return Get<int[]>(index); }
		public long[] GetLongArray(int index) { return Get<long[]>(index); }
		public float[] GetFloatArray(int index) { return Get<float[]>(index); }
		public double[] GetDoubleArray(int index) { return Get<double[]>(index); }
		public string[] GetUtfStringArray(int index) { return Get<string[]>(index); }
		public ISFSArray GetSFSArray(int index) { return Get<ISFSArray>(index); }
		public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index); }

		public void Add(SFSDataWrapper val) { data.Add(val); }
		void Add(SFSDataType type, object val) { data.Add(new SFSDataWrapper(val == null ? SFSDataType.NULL : type, val)); }
		public void AddNull() { Add(SFSDataType.NULL, null); }
		public void AddBool(bool val) { Add(SFSDataType.BOOL, val); }
		public void AddByte(byte val) { Add(SFSDataType.BYTE, val); }
		public void AddShort(short val) { Add(SFSDataType.SHORT, val); }
		public void AddInt(int val) { Add(SFSDataType.INT, val); }
		public void AddLong(long val) { Add(SFSDataType.LONG, val); }
		public void AddFloat(float val) { Add(SFSDataType.FLOAT, val); }
		public void AddDouble(double val) { Add(SFSDataType.DOUBLE, val); }
		public void AddUtfString(string val) { Add(SFSDataType.UTF_STRING, val); }
		public void AddText(string val) { Add(SFSDataType.TEXT, val); }
		public void AddBoolArray(bool[] val) { Add(SFSDataType.BOOL_ARRAY, val); }
		public void AddByteArray(ByteArray val) { Add(SFSDataType.BYTE_ARRAY, val); }
		public void AddShortArray(short[] val) { Add(SFSDataType.SHORT_ARRAY, val); }
		public void AddIntArray(int[] val) { Add(SFSDataType.INT_ARRAY, val); }
		public void AddLongArray(long[] val) { Add(SFSDataType.LONG_ARRAY, val); }
		public void AddFloatArray(float[] val) { Add(SFSDataType.FLOAT_ARRAY, val); }
		public void AddDoubleArray(double[] val) { Add(SFSDataType.DOUBLE_ARRAY, val); }
		public void AddUtfStringArray(string[] val) { Add(SFSDataType.UTF_STRING_ARRAY, val); }
		public void AddSFSArray(ISFSArray val) { Add(SFSDataType.SFS_ARRAY, val); }
		public void AddSFSObject(ISFSObject val) { Add(SFSDataType.SFS_OBJECT, val); }
	}

	public class SFSArrayLite : SFSArray
	{
		public static new SFSArrayLite NewInstance()
		{
			return new SFSArrayLite();
		}
	}
}
