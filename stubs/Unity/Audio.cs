// Stand-in for the Unity engine's audio (UnityEngine): clips of samples and a source that plays them.
// There is no sound device: the speaker prints one line for each clip it plays and stays busy for the
// clip's length.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] samples;
        private int channels;
        private int frequency;

        public float length => (float)samples.Length / channels / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = new float[lengthSamples * channels], channels = channels, frequency = frequency };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, samples, offsetSamples * channels, Math.Min(data.Length, samples.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : MonoBehaviour
    {
        private float endTime;

        public AudioClip clip { get; set; }

        public bool isPlaying => clip != null && PlayerLoop.time < endTime;

        public void Play()
        {
            endTime = Speak(clip);
        }

        public void Stop()
        {
            endTime = 0;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Speak(clip);
        }

        private static float Speak(AudioClip clip)
        {
            if (clip == null)
                return 0;
            Console.WriteLine($"[speaker] playing '{clip.name}', {clip.length:0.00} s");
            return PlayerLoop.time + clip.length;
        }
    }
}
