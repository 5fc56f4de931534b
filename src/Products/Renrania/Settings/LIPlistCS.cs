/*
 * Lists plist format choices: Auto, Binary and Xml.
 */
using System.Xml;

namespace PlistCS {
	public enum plistType{
		Auto,
		Binary,
		Xml,
	}
}
