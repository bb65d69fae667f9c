// Stand-in for Unity's engine: audio sources and clips; the speaker is standard output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return (float)samples / frequency; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		[NonSerialized] bool m_Playing;
		[NonSerialized] float m_Start, m_Time, m_Due;
		static List<AudioSource> s_Delayed = new List<AudioSource>();

		public bool isPlaying { get { return m_Playing && clip && (loop || Time.time < m_Start + clip.length); } }
		// Seconds into the clip.
		public float time
		{
			set { m_Time = value; m_Start = Time.time - value; }
		}
		public void Play() { PlayDelayed(0f); }
		public void PlayDelayed(float delay)
		{
			if (!clip) return;
			m_Playing = true;
			m_Due = Time.time + delay;
			m_Start = m_Due - m_Time;
			m_Time = 0f;
			if (delay > 0f) { if (!s_Delayed.Contains(this)) s_Delayed.Add(this); }
			else Say();
		}
		public void Stop() { m_Playing = false; m_Time = 0f; s_Delayed.Remove(this); }
		void Say() { Console.WriteLine("sound: " + clip.name + " (" + name + ")"); }
		// Called each frame by the loop: prints the line of each delayed source whose start has come.
		internal static void Tick()
		{
			foreach (var s in s_Delayed.ToArray())
				if (!s || !s.m_Playing) s_Delayed.Remove(s);
				else if (Time.time >= s.m_Due) { s_Delayed.Remove(s); s.Say(); }
		}
	}
}
