// Stand-in for the WasapiAudio library (not its code). The real library captures what a Windows machine plays
// (WASAPI loopback) and hands on its spectrum. There is no loopback device here: the sound that plays is the WAV
// file that the environment variable WASAPI_AUDIO_WAV names, read as it plays, 10 ms at a time. After each step the
// last window's FFT (NAudio) is folded into spectrumSize bands between minFrequency and maxFrequency and handed to
// receiveAudio. Without the variable nothing is captured and nothing is handed on.
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.Dsp;
using NAudio.Wave;
using WasapiAudio.Core;

namespace WasapiAudio
{
    public enum WasapiCaptureType
    {
        Loopback
    }

    public class WasapiAudio
    {
        public const string WavFileVariable = "WASAPI_AUDIO_WAV";

        const int FftExponent = 11;
        const int FftLength = 1 << FftExponent;

        readonly int spectrumSize, minFrequency, maxFrequency;
        readonly Action<float[]> receiveAudio;
        Thread thread;
        volatile bool listening;

        // Linear scaling is the only strategy: a band's value is the largest FFT magnitude in it.
        public WasapiAudio(WasapiCaptureType captureType, int spectrumSize, ScalingStrategy scalingStrategy, int minFrequency,
            int maxFrequency, object filters, Action<float[]> receiveAudio)
        {
            this.spectrumSize = spectrumSize;
            this.minFrequency = minFrequency;
            this.maxFrequency = maxFrequency;
            this.receiveAudio = receiveAudio;
        }

        public void StartListen()
        {
            var path = Environment.GetEnvironmentVariable(WavFileVariable);
            if (string.IsNullOrEmpty(path))
                return;
            listening = true;
            thread = new Thread(() => Play(path)) { IsBackground = true };
            thread.Start();
        }

        public void StopListen()
        {
            listening = false;
            thread?.Join();
            thread = null;
        }

        void Play(string path)
        {
            using var reader = new WaveFileReader(path);
            var samples = reader.ToSampleProvider();
            int channels = samples.WaveFormat.Channels, sampleRate = samples.WaveFormat.SampleRate;
            var window = new float[FftLength];
            var step = new float[sampleRate / 100 * channels];
            var clock = Stopwatch.StartNew();
            long played = 0;
            int read;
            while (listening && (read = samples.Read(step, 0, step.Length)) > 0)
            {
                int frames = read / channels;
                Array.Copy(window, frames, window, 0, FftLength - frames);
                for (int frame = 0; frame < frames; frame++)
                {
                    float sum = 0;
                    for (int channel = 0; channel < channels; channel++)
                        sum += step[frame * channels + channel];
                    window[FftLength - frames + frame] = sum / channels;
                }
                played += frames;
                var wait = TimeSpan.FromSeconds((double)played / sampleRate) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                receiveAudio(Spectrum(window, sampleRate));
            }
            if (listening)
                receiveAudio(new float[spectrumSize]); // The sound has ended.
        }

        float[] Spectrum(float[] window, int sampleRate)
        {
            var data = new Complex[FftLength];
            for (int i = 0; i < FftLength; i++)
                data[i].X = window[i] * (float)FastFourierTransform.HannWindow(i, FftLength);
            FastFourierTransform.FFT(true, FftExponent, data);

            var spectrum = new float[spectrumSize];
            for (int bin = 1; bin < FftLength / 2; bin++)
            {
                float frequency = bin * (float)sampleRate / FftLength;
                if (frequency < minFrequency || frequency >= maxFrequency)
                    continue;
                int band = (int)((frequency - minFrequency) / (maxFrequency - minFrequency) * spectrumSize);
                float magnitude = (float)Math.Sqrt(data[bin].X * data[bin].X + data[bin].Y * data[bin].Y);
                spectrum[band] = Math.Max(spectrum[band], magnitude);
            }
            return spectrum;
        }
    }
}

namespace WasapiAudio.Core
{
    public enum ScalingStrategy
    {
        Linear
    }
}
