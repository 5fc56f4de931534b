/*
 * Category-filtered logging front end over Unity's Debug console. Each level method (Debug, Log,
 * Warn, Error, Fatal, their one-letter aliases and the admin-only A variants) decides up front
 * whether a message may be written. It returns either a Unity logger delegate or a no-op, and
 * callers then invoke the result, as in PSLog.W(cat)(msg). The decision is also stored in the
 * shared static flags willLog and willBeFatal, which the Format helpers read. A Format call
 * therefore reflects whichever level method ran last. Enum categories become string keys through a
 * cached name lookup.
 */
using System;
using TaldaRio.Extensions;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TaldaRio
{
    public static class PSLog
    {
        public delegate void DebugLogger(string message);
        /// <summary>
        /// Shared do-nothing delegate, returned whenever a message is filtered out. The static
        /// constructor fills it.
        /// </summary>
        static DebugLogger noop;

        public enum ELogType
        {
            Debug, Log, Warn, Error, Fatal
        }

        /// <summary>
        /// Maps each level to its Unity sink. Debug has no entry, so the ContainsKey check in Log
        /// makes every Debug call return the no-op, even for an enabled category.
        /// </summary>
        static readonly Dictionary<ELogType, DebugLogger> loggermap =
            new Dictionary<ELogType, DebugLogger>();

        /// <summary>
        /// Set of enabled category keys. Only the presence of a key matters; EnableLogCat always
        /// stores true.
        /// </summary>
        static readonly Dictionary<string, bool> logCategories = 
            new Dictionary<string, bool>();

        /// <summary>
        /// Cached for the admin checks, and looked up again only while it is still null.
        /// </summary>
        static GameClient cachedGameClient;

        static PSLog()
        {
            noop += logNoop;

            // Fatal shares LogError with Error. What sets it apart is the extra exception report
            // made in PostFormat.
            loggermap[ELogType.Log] = (message) => { UnityEngine.Debug.Log(message); };
            loggermap[ELogType.Warn] = (message) => { UnityEngine.Debug.LogWarning(message); };
            loggermap[ELogType.Error] = (message) => { UnityEngine.Debug.LogError(message); };
            loggermap[ELogType.Fatal] = (message) => { UnityEngine.Debug.LogError(message); };
        }
		/// <summary>
		/// Maps a combined hash of the enum type and value to the category's name. ToLogHash fills
		/// it lazily.
		/// </summary>
		static readonly Dictionary<int, string> enumLUT = new Dictionary<int, string> ();

		/// <summary>
		/// Turns an enum category into its string key. The first call for a given type and value
		/// computes Name(true, true) and stores it; later calls reuse the stored string.
		/// </summary>
		public static string ToLogHash (Enum logCat) {
			string ret;
			var id = logCat.GetType ().GetHashCode () ^ logCat.GetHashCode ();
			if (!enumLUT.TryGetValue (id, out ret)) {
				ret = logCat.Name (true, true);
				enumLUT [id] = ret;
			}
			return ret;
		}

        /// <summary>
        /// Rebuilds the enabled set from the project settings. It clears the set, then enables each
        /// configured category whose admin-menu preference is on. With no LogSettings, every named
        /// category stays disabled.
        /// </summary>
        public static void InitCategories()
        {
            logCategories.Clear();

            var projectSettings = BaseSettings<ProjectSettings>.GetInstance();
            var logSettings = projectSettings.GameSettings.LogSettings;
            if (logSettings != null) {
                foreach (var logCat in logSettings.LogCategories)
                {
                    if (AdminLogMenu.IsEnabledPref(logCat))
                    {
                        EnableLogCat(logCat.Category);
                    }
                }
            }
        }
    
        /// <summary>
        /// Gate for the A variants. It returns false when no GameClient instance exists.
        /// </summary>
        private static bool IsAdmin()
        {
            if(cachedGameClient == null) {
                 cachedGameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
            }
            return cachedGameClient != null && cachedGameClient.IsPlayerAdmin();
        }
        

        /// <summary>
        /// Outcome of the most recent level call, read by Format and PostFormat.
        /// </summary>
        static bool willLog;
        static bool willBeFatal;

        /// <summary>
        /// Returns null without formatting anything when the last level call was filtered out.
        /// Example: after W("Net") passes, Format("Net", "{0} ms", 12) gives ":Net: 12 ms"; after
        /// Fatal, it gives ":FATAL:Net: 12 ms".
        /// </summary>
        public static string Format(string logCat, string message, params object[] args)
		{
            return PostFormat(!willLog ? null : 
				string.Format(":{0}: {1}",
                              (willBeFatal ? string.Format("FATAL:{0}", logCat) : logCat),
                              string.Format(message, args)));
		}

        public static string Format(Enum logCat, string message, params object[] args)
        {
            return Format(logCat.ToString(), message, args);
        }

		/// <summary>
		/// Lazy overload: the args function runs only when the message will be logged. A null
		/// function uses the message text as is, with no placeholder substitution.
		/// </summary>
		public static string Format (string logCat, string message, Func<object[]> args)
		{
			return PostFormat (!willLog ? null : 
				string.Format (":{0}: {1}", 
					(willBeFatal ? string.Format ("FATAL:{0}", logCat) : logCat),
					args == null ? message : string.Format (message, args ())));
		}

		public static string Format (Enum logCat, string message, Func<object[]> args)
		{
			return Format (logCat.ToString (), message, args);
		}

        /// <summary>
        /// For a fatal message that will be logged, this also reports it through
        /// DebugUtils.LogException before returning it.
        /// </summary>
        static string PostFormat(string message)
        {
            if(willLog && willBeFatal)
            {
                DebugUtils.LogException(message);
            }
            return message;
        }

        private static void logNoop(string Message)
        {
        }

        /// <summary>
        /// Central gate: a message is logged only if cond holds, the level allows the category, and
        /// the level has a sink. As a side effect it records the decision in willLog and
        /// willBeFatal, and that is what ties the next Format call to this one.
        /// </summary>
        private static DebugLogger Log(ELogType logType, string logCat = null, bool cond = true)
        {
            if(cond &&
                CanLog(logType, logCat) &&
                loggermap.ContainsKey(logType))
            {
                willLog = true;
                willBeFatal = logType == ELogType.Fatal;
                return loggermap[logType];
            }
            
            willLog = false;
            willBeFatal = false;
            return noop;
        }

        //debug
        public static DebugLogger Debug(string logCat = null, bool cond = true)
        {
            return Log(ELogType.Debug, logCat, cond);
        }
        /// <summary>
        /// The Enum overloads convert the category through ToLogHash; the one-letter names are
        /// plain aliases.
        /// </summary>
        public static DebugLogger Debug(Enum logCat, bool cond = true)
        {
            return Debug(ToLogHash(logCat), cond);
        }

        public static DebugLogger D(string logCat = null, bool cond = true)
        {
            return Debug(logCat, cond);
        }
        public static DebugLogger D(Enum logCat, bool cond = true)
        {
			return Debug(ToLogHash(logCat), cond);
        }

        //debug admin
        public static DebugLogger DebugA(string logCat = null, bool cond = true)
        {
            // IsAdmin is evaluated first, so the GameClient lookup happens even when cond is
            // false.
            return Debug(logCat, IsAdmin() && cond);
        }
        public static DebugLogger DebugA(Enum logCat, bool cond = true)
        {
			return DebugA(ToLogHash(logCat), cond);
        }

        public static DebugLogger DA(string logCat = null, bool cond = true)
        {
            return DebugA(logCat, cond);
        }
        public static DebugLogger DA(Enum logCat, bool cond = true)
        {
			return DebugA(ToLogHash(logCat), cond);
        }




        //log
        public static DebugLogger Log(string logCat = null, bool cond = true)
        {
            return Log(ELogType.Log, logCat, cond);
        }
        public static DebugLogger Log(Enum logCat, bool cond = true)
        {
			return Log(ToLogHash(logCat), cond);
        }
        public static DebugLogger L(string logCat = null, bool cond = true)
        {
            return Log(logCat, cond);
        }
        public static DebugLogger L(Enum logCat, bool cond = true)
        {
			return Log(ToLogHash(logCat), cond);
        }


        //log admin
        public static DebugLogger LogA(string logCat = null, bool cond = true)
        {
            return Log(logCat, IsAdmin() && cond);
        }
        public static DebugLogger LogA(Enum logCat, bool cond = true)
        {
			return LogA(ToLogHash(logCat), cond);
        }
        public static DebugLogger LA(string logCat = null, bool cond = true)
        {
            return LogA(logCat, cond);
        }
        public static DebugLogger LA(Enum logCat, bool cond = true)
        {
			return LogA(ToLogHash(logCat), cond);
        }



        //warn
        public static DebugLogger Warn(string logCat = null, bool cond = true)
        {
            return Log(ELogType.Warn, logCat, cond);
        }
        public static DebugLogger Warn(Enum logCat, bool cond = true)
        {
			return Warn(ToLogHash(logCat), cond);
        }

        public static DebugLogger W(string logCat = null, bool cond = true)
        {
            return Warn(logCat, cond);
        }
        public static DebugLogger W(Enum logCat, bool cond = true)
        {
			return Warn(ToLogHash(logCat), cond);
        }


        //warn admin
        public static DebugLogger WarnA(string logCat = null, bool cond = true)
        {
            return Warn(logCat, IsAdmin() && cond);
        }
        public static DebugLogger WarnA(Enum logCat, bool cond = true)
        {
			return WarnA(ToLogHash(logCat), cond);
        }
        public static DebugLogger WA(string logCat = null, bool cond = true)
        {
            return WarnA(logCat, cond);
        }
        public static DebugLogger WA(Enum logCat, bool cond = true)
        {
			return WarnA(ToLogHash(logCat), cond);
        }


        //error
        public static DebugLogger Error(string logCat = null, bool cond = true)
        {
            // Error and Fatal skip the category filter in CanLog, so they log whenever cond holds.
            return Log(ELogType.Error, logCat, cond);
        }

        public static DebugLogger Error(Enum logCat, bool cond = true)
        {
			return Error(ToLogHash(logCat), cond);
        }

        public static DebugLogger E(string logCat = null, bool cond = true)
        {
            return Error(logCat, cond);
        }
        public static DebugLogger E(Enum logCat, bool cond = true)
        {
			return Error(ToLogHash(logCat), cond);
        }

        //error admin
        public static DebugLogger ErrorA(string logCat = null, bool cond = true)
        {
            return Error(logCat, IsAdmin() && cond);
        }
        public static DebugLogger ErrorA(Enum logCat, bool cond = true)
        {
			return ErrorA(ToLogHash(logCat), cond);
        }

        public static DebugLogger EA(string logCat = null, bool cond = true)
        {
            return ErrorA(logCat, cond);
        }
        public static DebugLogger EA(Enum logCat, bool cond = true)
        {
			return ErrorA(ToLogHash(logCat), cond);
        }


        //fatal
        public static DebugLogger Fatal(string logCat = null, bool cond = true)
        {
            // Fatal also sets willBeFatal, so the next Format call adds the FATAL: prefix and
            // triggers a DebugUtils exception report.
            return Log(ELogType.Fatal, logCat, cond);
        }
        public static DebugLogger Fatal(Enum logCat, bool cond = true)
        {
			return Fatal(ToLogHash(logCat), cond);
        }

        public static DebugLogger F(string logCat = null, bool cond = true)
        {
            return Fatal(logCat, cond);
        }
        public static DebugLogger F(Enum logCat, bool cond = true)
        {
			return Fatal(ToLogHash(logCat), cond);
        }


        //fatal admin
        public static DebugLogger FatalA(string logCat = null, bool cond = true)
        {
            return Fatal(logCat, IsAdmin() && cond);
        }
        public static DebugLogger FatalA(Enum logCat, bool cond = true)
        {
			return FatalA(ToLogHash(logCat), cond);
        }

        public static DebugLogger FA(string logCat = null, bool cond = true)
        {
            return FatalA(logCat, cond);
        }
        public static DebugLogger FA(Enum logCat, bool cond = true)
        {
			return FatalA(ToLogHash(logCat), cond);
        }

		/// <summary>
		/// Logs the current stack trace with each line prefixed by the category name. The trace is
		/// split on newlines and the first and last pieces are dropped; for example, five pieces
		/// give three lines. It goes through Log(Enum), so the category filter applies.
		/// </summary>
		public static void StackTrace (Enum logCat) {
			var st = UnityEngine.StackTraceUtility.ExtractStackTrace ();
			var sb = new System.Text.StringBuilder ();
			var parts = st.Split ('\n');
			for (int i = 1; i < parts.Length - 1; ++i) {
				sb.AppendLine (string.Format ("{0}: {1}", logCat.ToString (), parts [i]));
			}
			Log (logCat, true).Invoke (sb.ToString ());
		}

        //util        
        public static bool CanLog(ELogType logType, string logCat)
        {
            return logType == ELogType.Error
                || logType == ELogType.Fatal
                || IsEnabled(logCat);
        }
        public static bool CanLog(ELogType logType, Enum logCat)
        {
			return CanLog(logType, ToLogHash(logCat));
        }

        /// <summary>
        /// A null or empty category counts as enabled, so uncategorized Log and Warn calls always
        /// print.
        /// </summary>
        public static bool IsEnabled(string logCat)
        {
            return string.IsNullOrEmpty(logCat) || logCategories.ContainsKey(logCat);
        }
        public static bool IsEnabled(Enum logCat)
        {
			return IsEnabled(ToLogHash(logCat));
        }
        /// <summary>
        /// Empty names are ignored, since IsEnabled already treats an empty category as enabled.
        /// </summary>
        public static void EnableLogCat(string logCat)
        {
            if (!string.IsNullOrEmpty(logCat))
            {
                logCategories[logCat] = true;
            }
        }
        public static void EnableLogCat(Enum logCat)
        {
			EnableLogCat(ToLogHash(logCat));
        }
        /// <summary>
        /// Removing a category that is not in the set does nothing.
        /// </summary>
        public static void SuppressLogCat(string logCat)
        {
            if (!string.IsNullOrEmpty(logCat) && logCategories.ContainsKey(logCat))
            {
                logCategories.Remove(logCat);
            }
        }
        public static void SuppressLogCat(Enum logCat)
        {
			SuppressLogCat(ToLogHash(logCat));
        }
    }
}
