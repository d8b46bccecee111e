/*
 * Plays one-shot effects and up to nine looping effects, all gated by the sound setting. One-shots
 * and the looping thruster share the serialized audio source, while Start replaces the channel
 * list with nine freshly added looping sources. PlayLoopSound hands back a channel that the caller
 * later passes to StopLoopSound.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Utils;
using GalaxyMerge.Profile;
using UnityEngine;

namespace GalaxyMerge.Managers
{
	[Serializable]
	public class SoundClip
	{
		public string clipKey;
		public AudioClip clip;
	}

	public class SoundManager : SingletonBehaviour<SoundManager>
	{
		[SerializeField]
		private List<SoundClip> soundClips = new List<SoundClip>();

		[SerializeField]
		private List<AudioSource> channels = new List<AudioSource>();
		
		[Range(0, 1)]
		[SerializeField]
		private float volume;

		[SerializeField]
		private AudioClip thrusterSound;

		[SerializeField] 
		private AudioSource audioSource;

		private void Start()
		{
			audioSource.loop = false;
			audioSource.playOnAwake = false;
			audioSource.volume = volume;

			channels = new List<AudioSource>();

			for (int i = 0; i < 9; i++)
			{
				var com = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
				channels.Add(com);
				com.loop = true;
				com.volume = volume;
				com.playOnAwake = false;
			}
			
			PlayThrusterSound();
		}

		public void PlaySound(string clipName)
		{
			if (string.IsNullOrEmpty(clipName))
				return;

			for (int i = 0; i < soundClips.Count; i++)
			{
				// There is no break, so every entry with a matching key plays, and an unknown key
				// plays nothing.
				if (soundClips[i].clipKey == clipName)
					StartClip(soundClips[i].clip);
			}
		}

		public void PlaySound(AudioClip clip)
		{
			if (clip == null)
				return;

			StartClip(clip);
		}

		private void StartClip(AudioClip clip)
		{
			if (!ProfileNode<SettingsData.BasicDataContainer, SettingsData>.Data.EnableSound)
				return;

			// PlayOneShot layers the clip over the thruster loop already playing on this source.
			audioSource.PlayOneShot(clip);
		}

		public AudioClip ClickSound;

		public AudioSource PlayLoopSound(AudioClip clip)
		{
			if (!ProfileNode<SettingsData.BasicDataContainer, SettingsData>.Data.EnableSound)
				return null;

			var channel = GetFreeChannel();

			// Returns null when sound is off or all nine channels are busy, so callers must allow
			// for that.
			if (channel == null)
				return null;

			channel.clip = clip;
			channel.loop = true;
			channel.Play();

			return channel;
		}

		public void StopLoopSound(AudioSource source)
		{
			if (source == null)
				return;
			source.Stop();
		}

		public void CheckSound()
		{
			if (!ProfileNode<SettingsData.BasicDataContainer, SettingsData>.Data.EnableSound)
			{
				// Stops playback only when sound is off. Turning sound back on restarts nothing
				// here, so PlayThrusterSound has to be called again.
				foreach (var source in channels)
					source.Stop();
				audioSource.Stop();
			}
		}

		private AudioSource GetFreeChannel()
		{
			for (int i = 0; i < channels.Count; i++)
			{
				if (!channels[i].isPlaying)
					return channels[i];
			}
			
			Debug.LogError("Something went horribly wrong: Can't get empty sound channel for playing loop sound");
			return null;
		}

		public void PlayThrusterSound()
		{
			if (!ProfileNode<SettingsData.BasicDataContainer, SettingsData>.Data.EnableSound)
				return;

			audioSource.clip = thrusterSound;
			audioSource.loop = true;
			audioSource.Play();
		}
	}
}
