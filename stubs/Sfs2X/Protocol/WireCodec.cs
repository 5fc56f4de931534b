// Stand-in for the SmartFox client API (Sfs2X): the stand-ins' own wire format between SmartFox and the game-server stand-in.
//
// Protocol (TCP, UTF-8, one JSON object a line). Every line is an SFSObject encoded by WireCodec.Encode: each value is
// tagged with its SFSDataType, e.g. {"name":{"t":"UTF_STRING","v":"bob"},"cards":{"t":"INT_ARRAY","v":[1,2]}};
// SFS_OBJECT values are such objects, SFS_ARRAY values are lists of tagged values, BYTE_ARRAY is a list of numbers.
// A message is {"c": UTF_STRING command, "p": SFS_OBJECT params}.
//
// Client -> server (c / p):
//   login                {zone, user, pass: UTF_STRING; params: SFS_OBJECT}
//   logout               {}
//   ext                  {cmd: UTF_STRING; params: SFS_OBJECT; room: INT room id (only when sent to a room); udp: BOOL (optional)}
//   subscribeRoomGroup   {groupId: UTF_STRING}
//   unsubscribeRoomGroup {groupId: UTF_STRING}
//   ping                 {}   (lag monitor, every few seconds once the game enables it; answer with c=pingPong)
//   reconnect            {user: UTF_STRING name, id: INT}   (after a dropped socket, only if login gave reconnectionSeconds > 0;
//                                                            the server restores that user's session and answers c=reconnect {},
//                                                            or refuses an unknown one by closing the socket)
// Server -> client: c is the SFSEvent name, p its fields:
//   login                {user: USER; zone: UTF_STRING; data: SFS_OBJECT; reconnectionSeconds: INT (optional, 0 = none)}
//   loginError           {errorMessage: UTF_STRING; errorCode: SHORT}
//   logout               {}
//   extensionResponse    {cmd: UTF_STRING; params: SFS_OBJECT; room: INT source room id (optional)}
//   roomJoin             {room: ROOM}   (the client's user joined it; it becomes LastJoinedRoom)
//   roomJoinError        {errorMessage; errorCode: SHORT}
//   userEnterRoom        {room: INT id; user: USER}
//   userExitRoom         {room: INT id; user: INT id}   (also for the client's own user leaving)
//   userVariablesUpdate  {user: USER whose "vars" holds only the changed variables (NULL value = removed)}
//   roomVariablesUpdate  {room: INT id; vars: SFS_OBJECT of the changed variables (NULL value = removed)}
//   roomGroupSubscribe   {groupId: UTF_STRING; newRooms: SFS_ARRAY of ROOM}
//   roomGroupUnsubscribe {groupId: UTF_STRING}
//   roomGroupSubscribeError / roomGroupUnsubscribeError / socketError {errorMessage; errorCode: SHORT}
//   adminMessage         {message: UTF_STRING; data: SFS_OBJECT (optional)}
//   pingPong             {}   (answer to ping)
//   any other SFSEvent name: its p fields become the event's Params as they are.
// USER = SFS_OBJECT {id: INT; name: UTF_STRING; privilegeId: SHORT (0 guest, 1 player, 2 moderator, 3 admin; optional);
//                    vars: SFS_OBJECT name -> value (optional)}
// ROOM = SFS_OBJECT {id: INT; name, groupId: UTF_STRING; isGame: BOOL; maxUsers: INT; userCount: INT (optional);
//                    vars: SFS_OBJECT (optional); users: SFS_ARRAY of USER (optional)}
// Variable values: NULL, BOOL, INT (BYTE/SHORT read as INT), DOUBLE (LONG/FLOAT read as DOUBLE), UTF_STRING, SFS_OBJECT, SFS_ARRAY.
// SFSRoom.FromSFSArray reads a room as SFS_ARRAY [INT id, UTF_STRING name, UTF_STRING groupId, BOOL isGame, INT maxUsers,
//                    INT userCount, SFS_OBJECT vars].
// Events made by the client itself: connection {success; errorMessage when false}, connectionLost {reason: "manual" |
// "unknown"}, connectionRetry, connectionResume, pingPong {lagValue: INT ms}.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace Sfs2X.Protocol
{
	public static class WireCodec
	{
		public static string Encode(ISFSObject obj)
		{
			return EncodeObject(obj).ToString(Formatting.None);
		}

		public static ISFSObject Decode(string line)
		{
			using (var reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None })
			{
				return DecodeObject(JObject.Load(reader));
			}
		}

		static JObject EncodeObject(ISFSObject obj)
		{
			var json = new JObject();
			foreach (string key in obj.GetKeys())
			{
				json[key] = EncodeValue(obj.GetData(key));
			}
			return json;
		}

		static JObject EncodeValue(SFSDataWrapper w)
		{
			SFSDataType type = (SFSDataType)w.Type;
			JToken v;
			if (w.Data == null)
			{
				v = JValue.CreateNull();
			}
			else if (w.Data is ISFSObject o)
			{
				v = EncodeObject(o);
			}
			else if (w.Data is ISFSArray a)
			{
				v = new JArray(Enumerable.Range(0, a.Size()).Select(i => EncodeValue(a.GetWrappedElementAt(i))));
			}
			else if (w.Data is ByteArray b)
			{
				v = new JArray(b.Bytes.Select(x => (int)x));
			}
			else if (type == SFSDataType.CLASS)
			{
				throw new NotSupportedException("SFSDataType.CLASS is not sent on the wire");
			}
			else
			{
				v = JToken.FromObject(w.Data);
			}
			return new JObject { ["t"] = type.ToString(), ["v"] = v };
		}

		static ISFSObject DecodeObject(JObject json)
		{
			var obj = SFSObject.NewInstance();
			foreach (var prop in json.Properties())
			{
				obj.Put(prop.Name, DecodeValue((JObject)prop.Value));
			}
			return obj;
		}

		static SFSDataWrapper DecodeValue(JObject tagged)
		{
			var type = (SFSDataType)Enum.Parse(typeof(SFSDataType), (string)tagged["t"]);
			JToken v = tagged["v"];
			if (v == null || v.Type == JTokenType.Null)
			{
				return new SFSDataWrapper(type, null);
			}
			object data;
			switch (type)
			{
				case SFSDataType.BOOL: data = v.ToObject<bool>(); break;
				case SFSDataType.BYTE: data = v.ToObject<byte>(); break;
				case SFSDataType.SHORT: data = v.ToObject<short>(); break;
				case SFSDataType.INT: data = v.ToObject<int>(); break;
				case SFSDataType.LONG: data = v.ToObject<long>(); break;
				case SFSDataType.FLOAT: data = v.ToObject<float>(); break;
				case SFSDataType.DOUBLE: data = v.ToObject<double>(); break;
				case SFSDataType.UTF_STRING:
				case SFSDataType.TEXT: data = v.ToObject<string>(); break;
				case SFSDataType.BOOL_ARRAY: data = v.ToObject<bool[]>(); break;
				case SFSDataType.BYTE_ARRAY: data = new ByteArray(v.Select(x => x.ToObject<byte>()).ToArray()); break;
				case SFSDataType.SHORT_ARRAY: data = v.ToObject<short[]>(); break;
				case SFSDataType.INT_ARRAY: data = v.ToObject<int[]>(); break;
				case SFSDataType.LONG_ARRAY: data = v.ToObject<long[]>(); break;
				case SFSDataType.FLOAT_ARRAY: data = v.ToObject<float[]>(); break;
				case SFSDataType.DOUBLE_ARRAY: data = v.ToObject<double[]>(); break;
				case SFSDataType.UTF_STRING_ARRAY: data = v.ToObject<string[]>(); break;
				case SFSDataType.SFS_OBJECT: data = DecodeObject((JObject)v); break;
				case SFSDataType.SFS_ARRAY:
					var arr = SFSArray.NewInstance();
					foreach (JToken item in v)
					{
						arr.Add(DecodeValue((JObject)item));
					}
					data = arr;
					break;
				default: throw new NotSupportedException("SFSDataType." + type + " is not read from the wire");
			}
			return new SFSDataWrapper(type, data);
		}
	}
}
