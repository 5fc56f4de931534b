/*
 * Turns the web API's JSON login answer into either a credentials object or an Error, and reads
 * the error of answers that carry no credentials. Both paths parse the text with ParseHash, then
 * ErrorOf turns an "error" entry into a Server error; Parse then reads each field with Str and
 * Flag and treats a missing token as an error. Cancelled, Platform and HTTP errors are built by
 * callers through the factory methods, and each error maps to a locale key by its Code.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio
{
	// What the web API answers to a login: the TalsaVik token and the account, or an error ({"error": code, "message": text}).
	public class TalsavikCredentials
	{
		public struct Error
		{
			public enum Kind { Cancelled, Platform, HTTP, Server }

			public Kind Type { get; private set; }
			public string Code { get; private set; }
			public string Message { get; private set; }

			public static Error Cancelled(string message)
			{
				return new Error { Type = Kind.Cancelled, Code = "cancelled", Message = message };
			}

			public static Error PlatformError(string message = null)
			{
				return new Error { Type = Kind.Platform, Code = "platform", Message = message };
			}

			public static Error HTTPError(string message)
			{
				return new Error { Type = Kind.HTTP, Code = "http", Message = message };
			}

			public static Error ServerError(string code, string message)
			{
				// An empty or null code becomes "unknown", so GetLocaleKey still yields
				// Login.Error.unknown.
				return new Error { Type = Kind.Server, Code = string.IsNullOrEmpty(code) ? "unknown" : code, Message = message };
			}

			// Locale key of the message shown to the player, e.g. Login.Error.wrong_password
			public string GetLocaleKey()
			{
				return "Login.Error." + Code;
			}

			public override string ToString()
			{
				return string.Format("{0}:{1} {2}", Type, Code, Message);
			}
		}

		public string TalsavikToken;
		public string AuthType;
		public string Username;
		public string Password;
		public string Environment;
		public long IdUser;
		public int IdVideoGame;
		public bool ShowPubli;
		public bool ShowRewards;
		public bool ShowOfferwalls;

		public static Either<Error, TalsavikCredentials> Parse(string data)
		{
			Hashtable hash = ParseHash(data);
			if (hash == null)
			{
				// Empty text, or text that fails to parse, becomes a bad_response error whose
				// message is the raw answer.
				return Either<Error, TalsavikCredentials>.Left(Error.ServerError("bad_response", data));
			}
			Error? error = ErrorOf(hash);
			if (error != null)
			{
				return Either<Error, TalsavikCredentials>.Left(error.Value);
			}
			var credentials = new TalsavikCredentials
			{
				TalsavikToken = Str(hash, "talsavikToken"),
				AuthType = Str(hash, "authType"),
				Username = Str(hash, "username"),
				Password = Str(hash, "password"),
				Environment = Str(hash, "environment"),
				IdUser = Convert.ToInt64(hash["idUser"] ?? 0L),
				IdVideoGame = Convert.ToInt32(hash["idVideoGame"] ?? 0),
				ShowPubli = Flag(hash, "showPubli"),
				ShowRewards = Flag(hash, "showRewards"),
				ShowOfferwalls = Flag(hash, "showOfferwalls"),
			};
			// A well-formed answer without a token still counts as failed, as no_token with the
			// raw answer as message.
			if (string.IsNullOrEmpty(credentials.TalsavikToken))
			{
				return Either<Error, TalsavikCredentials>.Left(Error.ServerError("no_token", data));
			}
			return Either<Error, TalsavikCredentials>.Right(credentials);
		}

		// The error of an answer that carries no credentials (logout, recover); null when it succeeded.
		public static Error? GetError(string data)
		{
			Hashtable hash = ParseHash(data);
			return hash == null ? Error.ServerError("bad_response", data) : ErrorOf(hash);
		}

		private static Hashtable ParseHash(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return null;
			}
			try
			{
				// Any parse exception is swallowed; Parse and GetError turn the null into
				// bad_response.
				return data.FromJSONString();
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static Error? ErrorOf(Hashtable hash)
		{
			// An entry of false or null means success; any other value is the code, e.g. {"error":
			// "wrong_password", "message": "..."} gives Server:wrong_password.
			if (hash.ContainsKey("error") && hash["error"] != null && !(hash["error"] is bool && !(bool)hash["error"]))
			{
				return Error.ServerError(hash["error"].ToString(), Str(hash, "message"));
			}
			return null;
		}

		private static string Str(Hashtable hash, string key)
		{
			// Absent keys and JSON nulls both give null; other values use their ToString, so a
			// number 5 gives "5".
			return hash[key] != null ? hash[key].ToString() : null;
		}

		private static bool Flag(Hashtable hash, string key)
		{
			object value = hash[key];
			// Accepts a real bool, the text or number 1, or "true" in any case; "yes", 0 or a
			// missing key give false.
			return value is bool ? (bool)value : value != null && (value.ToString() == "1" || value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase));
		}
	}

	public static class TalsavikCredentialsErrorExt
	{
		public static string DebugText(this TalsavikCredentials.Error error)
		{
			return error.ToString();
		}

		public static string DebugText(this TalsavikCredentials.Error? error)
		{
			// Gives "No error" for a null error, matching GetError's null on success.
			return error != null ? error.Value.DebugText() : "No error";
		}
	}
}
