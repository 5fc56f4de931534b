/*
 * Fetches the SKU list for the current payment platform from the game server and hands it to a
 * callback as a string array with a success flag. Outside play mode it blocks on a WWW request; in
 * play mode it uses HTTPClient with a 30 second timeout. Both read the array under the
 * payment-platform key of the JSON reply, and a request error or missing list gives an empty array
 * and false.
 */
namespace TaldaRio {
	using TaldaRio.Extensions;
	using System;
	using System.Collections;
	using UnityEngine;

	public static class StoreSKUManager {
		public static void RequestDevicePayments(Action<string[], bool> onRequest) {
			PSLog.L(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Requesting SKU's"));

			string url = string.Format("{0}/api/payment/{1}/{2}/devicePayments",
										ProjectSettings.GetGameHost(),
										ProjectSettings.GetPlatformLabel(),
										ProjectSettings.GetGameName());

			if (!Application.isPlaying) {
				EditorGet(url, onRequest);
			} else {
				RuntimeGet(url, onRequest);
			}
		}

		static void EditorGet(string url, Action<string[], bool> onRequest) {
			WWW www = new WWW(url);
			// Busy-waits until the request is done, blocking the caller for the whole request.
			do { /* wait here */ } while (!www.isDone);

			if (www.error == null) {
				Hashtable serverResult = www.text.FromJSONString();
				// as ArrayList gives null for a missing key or a value that is not a list, and
				// that case is logged as invalid JSON.
				ArrayList skuList = (serverResult[ProjectSettings.GetPaymentPlatform()] as ArrayList);
				if (skuList == null) {
					PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs,
						"Requesting SKU's invalid JSON: {0}", www.text));
					onRequest(new string[] { }, false);
					return;
				}
				string[] sku_array = new string[skuList.Count];
				for (int i = 0; i < sku_array.Length; ++i) {
					sku_array[i] = (string)skuList[i];
				}

				onRequest(sku_array, true);
			}
			else {
				PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs,
					"Requesting SKU's with error: {0}", www.error));
				onRequest(new string[] { }, false);
			}
		}

		static void RuntimeGet(string url, Action<string[], bool> onRequest) {
			// request the settings remotely
			HTTPClient.Instance.Get(url, delegate(HTTPClient.ResponseData response) {
				if (response.HasError) {
					PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs,
						"Requesting SKU's with error: {0}", response.DisplayError));
					onRequest(new string[] { }, false);
				} else {
					// The reply is expected to map each payment platform to a list of SKU strings;
					// only the current platform's entry is read.
					Hashtable serverResult = response.Data.FromJSONString();
					ArrayList skuList = serverResult[ProjectSettings.GetPaymentPlatform()] as ArrayList;

					if (skuList == null) {
						PSLog.E(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs,
							"Requesting SKU's invalid JSON: {0}", response.Data));
						onRequest(new string[]{}, false);
					} else {
						string[] sku_array = new string[skuList.Count];
						for (int i = 0; i < sku_array.Length; ++i) {
							sku_array[i] = (string)skuList[i];
						}
						onRequest(sku_array, true);
					}
				}
			}, 30.0f);
		}
	}
}
