/*
 * Converts between SmartFox data objects and plain Hashtable/ArrayList trees so they can travel to
 * and from JSON. ToHash and ToArrayList recurse into nested SFS objects and arrays and keep leaf
 * values as stored. ToSfsObject and ToSfsArray go the other way, with ToSfsDataWrapper choosing
 * the SFS type tag for each value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Protocol.Serialization;

namespace TaldaRio.Helpers.CrossPlatform {
	public static class SmartFoxHelpers {
		/// <summary>
		/// A generic dictionary marked with the SFS serializable interface; it adds no members of
		/// its own.
		/// </summary>
		public class SfsDictionary<TKey, TValue> : Dictionary<TKey, TValue>, SerializableSFSType {
		}


		/// <summary>
		/// Returns the same table unmodified. CreateBaseEvent passes its table through here.
		/// </summary>
		public static Hashtable SanitizeHashtableX (this Hashtable h) {
			return h;
		}

		public static string ToJsonX (this ISFSObject sfsObj) {
			return sfsObj.ToHash ().ToJSONString ();
		}

		public static Hashtable ToHash (this ISFSObject sfsObj) {
			var decoded = new Hashtable ();

			foreach (string key in sfsObj.GetKeys()) {
				SFSDataWrapper wrappedData = sfsObj.GetData (key);

				// Nested containers are converted recursively. Every other type tag keeps its raw
				// Data value.
				switch (wrappedData.Type) {
					case (int)SFSDataType.SFS_OBJECT:
						decoded.Add( key, ( wrappedData.Data as ISFSObject ).ToHash() );
						break;
					case (int)SFSDataType.SFS_ARRAY:
						decoded.Add( key, ( wrappedData.Data as ISFSArray ).ToArrayList() );
						break;
					default:
						decoded.Add( key, wrappedData.Data );
						break;
				}
			}

			return decoded;
		}

		/// <summary>
		/// Walks the array by index with GetWrappedElementAt so that each element's type tag is
		/// available, mirroring the recursion in ToHash.
		/// </summary>
		public static ArrayList ToArrayList (this ISFSArray sfsArray) {
			ArrayList array = new ArrayList ();

			for (int i = 0; i < sfsArray.Size (); i++) {
				SFSDataWrapper wrappedData = sfsArray.GetWrappedElementAt (i);

				switch (wrappedData.Type) {
					case (int)SFSDataType.SFS_OBJECT:
						array.Add( ( wrappedData.Data as ISFSObject ).ToHash() );
						break;
					case (int)SFSDataType.SFS_ARRAY:
						array.Add( ( wrappedData.Data as ISFSArray ).ToArrayList() );
						break;
					default:
						array.Add( wrappedData.Data );
						break;
				}
			}

			return array;
		}

		public static ISFSObject ToSfsObject (this string json) {
			return json.FromJSONString ().ToSfsObject ();
		}

		/// <summary>
		/// Each key is cast to string, so a Hashtable with a non-string key throws
		/// InvalidCastException.
		/// </summary>
		public static ISFSObject ToSfsObject (this Hashtable h) {
			var result = SFSObjectLite.NewInstance ();

			foreach (DictionaryEntry pair in h) {
				result.Put ((string)pair.Key, pair.Value.ToSfsDataWrapper ());
			}

			return result;
		}

		public static ISFSArray ToSfsArray (this ArrayList array) {
			var result = SFSArrayLite.NewInstance ();

			for (var i = 0; i < array.Count; i++) {
				var data = array [i].ToSfsDataWrapper ();
				if (data == null) {
					throw new InvalidOperationException ("JSON > ISFSArray error: could not decode value for object: " + array [i]);
				}
				result.Add (data);
			}

			return result;
		}

		/// <summary>
		/// Picks an SFS type tag from the runtime type. Only null, int, long, double, bool, string,
		/// Hashtable and ArrayList are accepted; a float or a short, for example, reaches the
		/// ArgumentException.
		/// </summary>
		public static SFSDataWrapper ToSfsDataWrapper (this object data) {
			if (data == null) {
				return new SFSDataWrapper (SFSDataType.NULL, null);
			}
			if (data is int) {
				return new SFSDataWrapper (SFSDataType.INT, (int)data);
			}
			if (data is long) {
				return new SFSDataWrapper (SFSDataType.LONG, (long)data);
			}
			if (data is double) {
				return new SFSDataWrapper (SFSDataType.DOUBLE, (double)data);
			}
			if (data is bool) {
				return new SFSDataWrapper (SFSDataType.BOOL, (bool)data);
			}
			if (data is string) {
				return new SFSDataWrapper (SFSDataType.UTF_STRING, (string)data);
			}
			if (data is Hashtable) {
				Hashtable map = data as Hashtable;

				// An empty Hashtable is sent as NULL rather than as an empty SFS object, so {}
				// does not round-trip.
				if (map.Count == 0) {
					return new SFSDataWrapper (SFSDataType.NULL, null);
				}

				return new SFSDataWrapper (SFSDataType.SFS_OBJECT, map.ToSfsObject ());
			}

			if (data is ArrayList) {
				return new SFSDataWrapper (SFSDataType.SFS_ARRAY, (data as ArrayList).ToSfsArray ());
			}

			throw new ArgumentException (string.Format("Unrecognized DataType while converting JsonData object to SFSObject. Object: {0}, Type: {1}", data, data.GetType().ToString()));
		}

		public static BaseEvent CreateBaseEvent (string type, Hashtable h) {
			return new BaseEvent (type, h.SanitizeHashtableX ());
		}
	}
}
