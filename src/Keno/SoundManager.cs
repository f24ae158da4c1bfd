using System.Collections.Generic;
using UnityEngine;

namespace Keno
{
	public static class SoundManager
	{
		private static bool m_IsMuted = false;
		private static List<AudioSource> m_Sources = new List<AudioSource>();

		// Plays the clip from Resources on its own object; a clip that does not loop removes itself when it ends
		public static AudioSource PlaySFX(string clipName, bool loop = false)
		{
			if (!Data.Instance.isSoundsOn)
			{
				return null;
			}

			AudioClip clip = Resources.Load<AudioClip>(clipName);

			GameObject sfxObject = new GameObject("SFX-" + clipName);
			Object.DontDestroyOnLoad(sfxObject);

			AudioSource source = sfxObject.AddComponent<AudioSource>();
			source.clip = clip;
			source.loop = loop;
			source.mute = m_IsMuted;
			source.Play();

			if (!loop)
			{
				Object.Destroy(sfxObject, clip != null ? clip.length : 0);
			}

			m_Sources.RemoveAll(item => item == null);
			m_Sources.Add(source);
			return source;
		}

		public static void StopSFXObject(AudioSource source)
		{
			if (source != null)
			{
				source.Stop();
				m_Sources.Remove(source);
				Object.Destroy(source.gameObject);
			}
		}

		// Mutes (or unmutes) the sources playing now and the ones played later
		public static void Mute(bool mute)
		{
			m_IsMuted = mute;
			m_Sources.RemoveAll(item => item == null);
			foreach (AudioSource source in m_Sources)
			{
				source.mute = mute;
			}
		}
	}
}
