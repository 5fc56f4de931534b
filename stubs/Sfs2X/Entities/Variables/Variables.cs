// Stand-in for the SmartFox client API (Sfs2X): user and room variables (a named value of one of the variable types).
using System;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
	public enum VariableType
	{
		NULL, BOOL, INT, DOUBLE, STRING, OBJECT, ARRAY
	}

	public interface Variable
	{
		string Name { get; }
		VariableType Type { get; }
		object Value { get; }
		bool GetBoolValue();
		int GetIntValue();
		double GetDoubleValue();
		string GetStringValue();
		ISFSObject GetSFSObjectValue();
		ISFSArray GetSFSArrayValue();
		bool IsNull();
	}

	public interface UserVariable : Variable
	{
	}

	public interface RoomVariable : Variable
	{
	}

	public class BaseVariable : Variable
	{
		// Whole numbers up to int are kept as INT, long/float/double as DOUBLE.
		public BaseVariable(string name, object value)
		{
			Name = name;
			switch (value)
			{
				case null: Type = VariableType.NULL; break;
				case bool _: Type = VariableType.BOOL; break;
				case byte _:
				case short _:
				case int _: Type = VariableType.INT; value = Convert.ToInt32(value); break;
				case long _:
				case float _:
				case double _: Type = VariableType.DOUBLE; value = Convert.ToDouble(value); break;
				case string _: Type = VariableType.STRING; break;
				case ISFSObject _: Type = VariableType.OBJECT; break;
				case ISFSArray _: Type = VariableType.ARRAY; break;
				default: throw new ArgumentException("Unsupported variable value type: " + value.GetType());
			}
			Value = value;
		}

		public string Name { get; private set; }
		public VariableType Type { get; private set; }
		public object Value { get; private set; }

		public bool GetBoolValue() { return (bool)Value; }
		public int GetIntValue() { return Convert.ToInt32(Value); }
		public double GetDoubleValue() { return Convert.ToDouble(Value); }
		public string GetStringValue() { return (string)Value; }
		public ISFSObject GetSFSObjectValue() { return (ISFSObject)Value; }
		public ISFSArray GetSFSArrayValue() { return (ISFSArray)Value; }
		public bool IsNull() { return Type == VariableType.NULL; }

		public override string ToString()
		{
			return string.Format("[Var: {0}, Type: {1}, Value: {2}]", Name, Type, Value);
		}
	}

	public class SFSUserVariable : BaseVariable, UserVariable
	{
		public SFSUserVariable(string name, object value) : base(name, value) { }
	}

	public class SFSRoomVariable : BaseVariable, RoomVariable
	{
		public SFSRoomVariable(string name, object value) : base(name, value) { }
	}
}
