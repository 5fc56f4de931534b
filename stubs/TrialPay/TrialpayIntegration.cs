// Stand-in for the TrialPay SDK (offer wall): the parameters are kept; no touchpoint ever has offers, so the wall never opens.
using System.Collections.Generic;
using UnityEngine;

public interface ITrialpayIntegration
{
	void setVerbose(bool verbose);
	void registerVic(string touchpointName, string vic);
	void startAvailabilityCheck(string touchpointName);
	string getSdkVersion();
	void setSid(string sid);
	void setAge(int age);
	void setGender(char gender);
	void setCustomParam(string paramName, string paramValue);
	void open(string touchpointName);
	bool isAvailable(string touchpointName);
}

public class TrialpayIntegration : ITrialpayIntegration
{
	static TrialpayIntegration instance;

	public static bool isWallOpen { get; private set; }

	public static ITrialpayIntegration getInstance()
	{
		return instance ?? (instance = new TrialpayIntegration());
	}

	bool verbose;
	readonly Dictionary<string, string> vics = new Dictionary<string, string>();
	readonly Dictionary<string, string> customParams = new Dictionary<string, string>();
	string sid;
	int age;
	char gender;

	public void setVerbose(bool verbose) { this.verbose = verbose; }
	public void registerVic(string touchpointName, string vic) { vics[touchpointName] = vic; }
	public void setSid(string sid) { this.sid = sid; }
	public void setAge(int age) { this.age = age; }
	public void setGender(char gender) { this.gender = gender; }
	public void setCustomParam(string paramName, string paramValue) { customParams[paramName] = paramValue; }

	public string getSdkVersion()
	{
		// This gives the assembly version of this stub, not the version of the TrialPay SDK.
		return typeof(TrialpayIntegration).Assembly.GetName().Version.ToString();
	}

	public void startAvailabilityCheck(string touchpointName)
	{
		Log(string.Format("availability check for {0} (vic {1}): no offers", touchpointName, vics.ContainsKey(touchpointName) ? vics[touchpointName] : "none"));
	}

	public bool isAvailable(string touchpointName)
	{
		return false;
	}

	public void open(string touchpointName)
	{
		Debug.Log(string.Format("TrialPay: no offers for {0} (sid {1}), the wall stays closed", touchpointName, sid));
	}

	void Log(string message)
	{
		if (verbose)
		{
			Debug.Log("TrialPay: " + message);
		}
	}
}
