/*
 * Reads an optional preinstall JSON file from fixed device folders and exposes its psAffiliate
 * value. The parsed table is loaded on first access.
 */
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.IO;

namespace TaldaRio {
	public class PreinstallTracking {
		private static Hashtable _trackingInfo = null;
		private static Hashtable trackingInfo {
			get { 
				if (_trackingInfo == null)
					_trackingInfo = GetTrackingInfo ();

				return _trackingInfo;
			}
		}

		public static string Affiliate {
			get {
				return trackingInfo.NullChain (i => i.GetOrDefault<string> ("psAffiliate"));
			}
		}

		private static Hashtable GetTrackingInfo ()
		{
			try {
				var bundleId = BaseSettings<ProjectSettings>.GetInstance ().GetCurrentPlatformSettings ().BundleIdentifier;
				string[] filenames = new string[] {"ps_preinstall_" + bundleId, ".ps_preinstall_" + bundleId};
				// Each folder is tried with a plain and a dot-prefixed file name built from the
				// bundle identifier. The break leaves only the file-name loop, so a match in a
				// later folder replaces an earlier one.
				string[] paths = new string[] {
					"/system/etc/",
					PriroVio.PSPluginController.GetSdCardPath() + "/",
					"/storage/sdcard0/",
					"/sdcard/",
					"/mnt/sdcard/",
					"/storage/emulated/0/",
					"/storage/emulated/legacy/"
				};

				var trackingJson = String.Empty;
				for (var i = 0; i < paths.Length; i++)
				{
					for (var j = 0; j < filenames.Length; j++)
					{
						if (File.Exists(paths[i] + filenames[j])) 
						{
							trackingJson = File.ReadAllText(paths[i] + filenames[j]);
							break;
						}
					}
				}

				if (!string.IsNullOrEmpty(trackingJson)) 
				{
					return XUPorterJSON.MiniJsonExtensions.hashtableFromJson(trackingJson);
				}
				// If no file is found, null is returned, so the cache stays empty and the folders
				// are searched again on the next Affiliate read. An exception instead yields an
				// empty table, which is cached.
				return null;
			} catch (Exception e) {
				UnityEngine.Debug.LogWarning(e.ToString());
			}

			return new Hashtable ();
		}
	}
}
