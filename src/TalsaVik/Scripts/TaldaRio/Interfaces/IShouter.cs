/*
 * Declares an audio playback contract that resolves shout keys through registered ShouterBank
 * objects and returns Unity AudioSource objects. Many operations come in paired string and Enum
 * overloads. They cover one-shot shouts, indexed variants with optional completion callbacks,
 * loops exposed as LoopSource objects, queuing and preloading. Music playback has its own mute and
 * enable controls. Banks can be registered and unregistered one at a time or as lists, and each of
 * these calls returns a bool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TaldaRio
{
	public interface IShouter
	{
		bool RegisterBank( ShouterBank bank );
		bool RegisterBanks( List<ShouterBank> banks );
		bool UnregisterBank( ShouterBank bank );
		bool UnregisterBanks( List<ShouterBank> bank );

		ShouterBank GetShouterBank( string shout );

		List<string> GetKeys();

		bool HasShout( string shout );

		AudioSource Shout( string shout, Action onFinished = null );
		AudioSource Shout( string shout, int index, Action onFinished = null );
		LoopSource GetActiveShoutLoop( string shout );
		LoopSource GetActiveShoutLoop( Enum shout );
		AudioSource ShoutLoop( string shout );
		void StopLoopsFrom( ShouterBank bank );
		/// <summary>
		/// fateTime defaults to 0.25 and goes with the fade flag, which defaults to true.
		/// </summary>
		void StopShoutLoop( string shout, bool fade = true, float fateTime = 0.25f );
		void StopShoutLoop( Enum shout, bool fade = true, float fateTime = 0.25f );
		void ClearShoutLoop( string shout );
		void ClearShoutLoop( Enum shout );



		AudioSource Shout( Enum shout, Action onFinished = null );
		AudioSource Shout( Enum shout, int index, Action onFinished = null );
		AudioSource ShoutLoop( Enum shout );
		AudioSource LoadShout( string shout, bool loop );
		AudioSource LoadShout( Enum shout, bool loop );
		void QueueShout( string shout );
		void QueueShout( Enum shout );

		bool IsMusicPlaying();
		void MuteMusic( bool mute );
		/// <summary>
		/// If EnableMusic is false, will mute the music otherwise will unmute the music
		/// </summary>
		/// <param name="enable"></param>
		void EnableMusic( bool enable );
		/// <summary>
		/// volume defaults to -1.0f when omitted. Unlike Shout, this call returns a bool instead of
		/// an AudioSource.
		/// </summary>
		bool ShoutMusic( string shout, float volume = -1.0f );
		bool ShoutMusic( Enum shout, float volume = -1.0f );
		AudioSource GetCurrentMusic();
	}
}
