using System.Collections.Generic;

namespace TaldaRio
{
	public interface ITrialpayIntegration
	{
		void setVerbose(bool verbose);
		void registerVic(string touchpoint, string vic);
		void startAvailabilityCheck(string touchpoint);
		string getSdkVersion();
		void setSid(string sid);
		void setAge(int age);
		void setGender(char gender);
		void setCustomParam(string name, string value);
		void open(string touchpoint);
		bool isAvailable(string touchpoint);
	}

	// TrialPay offer wall. The desktop player has no native wall: touchpoints are registered but never have offers.
	public class TrialpayIntegration : ITrialpayIntegration
	{
		private static TrialpayIntegration instance;

		public static bool isWallOpen { get; private set; }

		public static ITrialpayIntegration getInstance()
		{
			return instance ?? (instance = new TrialpayIntegration());
		}

		private bool verbose;
		private readonly Dictionary<string, string> vics = new Dictionary<string, string>();
		private readonly Dictionary<string, bool> availability = new Dictionary<string, bool>();
		private readonly Dictionary<string, string> customParams = new Dictionary<string, string>();
		public string Sid { get; private set; }
		public int Age { get; private set; }
		public char Gender { get; private set; }

		public void setVerbose(bool verbose) { this.verbose = verbose; }
		public void registerVic(string touchpoint, string vic) { vics[touchpoint] = vic; }
		public string getSdkVersion() { return "none"; }
		public void setSid(string sid) { Sid = sid; }
		public void setAge(int age) { Age = age; }
		public void setGender(char gender) { Gender = gender; }
		public void setCustomParam(string name, string value) { customParams[name] = value; }

		// Only registered touchpoints are checked; no offers are found here.
		public void startAvailabilityCheck(string touchpoint)
		{
			availability[touchpoint] = false;
		}

		public bool isAvailable(string touchpoint)
		{
			bool available;
			return availability.TryGetValue(touchpoint, out available) && available;
		}

		public void open(string touchpoint)
		{
			if (!isAvailable(touchpoint))
			{
				if (verbose)
					UnityEngine.Debug.Log("TrialPay: no offers for touchpoint " + touchpoint);
				return;
			}
			isWallOpen = true;
		}
	}
}
