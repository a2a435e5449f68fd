// Stands in for Android.Media.MediaPlayer: "plays" an mp3 for its length on the phone's clock, then calls OnCompletion on the UI thread.
using System;
using System.IO;
using Android.Emulator;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        enum State { Idle, Initialized, Prepared, Started, Paused, Stopped, Completed, End }

        State mState;
        IOnCompletionListener mCompletion;
        DeviceTimer mTimer;
        DateTime mStartedAt;
        TimeSpan mPosition;

        internal string Path { get; private set; }
        public int Duration { get; private set; }
        public int CurrentPosition => (int)(mState == State.Started ? mPosition + (Phone.Current.Now - mStartedAt) : mPosition).TotalMilliseconds;
        public bool IsPlaying => mState == State.Started;

        public interface IOnCompletionListener { void OnCompletion(MediaPlayer mp); }

        public void SetOnCompletionListener(IOnCompletionListener listener) => mCompletion = listener;

        void Check(string method, params State[] valid)
        {
            if (Array.IndexOf(valid, mState) < 0) throw new Java.Lang.IllegalStateException(method + " called in state " + mState);
        }

        /// <summary>
        /// Offset and length are ignored: the whole file at fd.Path is measured and played, while
        /// Android plays only length bytes starting at offset.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            Check("setDataSource", State.Idle);
            Path = fd.Path;
            mState = State.Initialized;
        }

        public void Prepare()
        {
            Check("prepare", State.Initialized, State.Stopped);
            Duration = (int)Mp3.Length(Path).TotalMilliseconds;
            mPosition = TimeSpan.Zero;
            mState = State.Prepared;
        }

        public void Start()
        {
            Check("start", State.Prepared, State.Started, State.Paused, State.Completed);
            if (mState == State.Started) return;
            if (mState == State.Completed) mPosition = TimeSpan.Zero;
            mState = State.Started;
            mStartedAt = Phone.Current.Now;
            Phone.Current.Speaker = this;
            mTimer = Phone.Current.Schedule(TimeSpan.FromMilliseconds(Duration) - mPosition, Complete);
        }

        void Complete()
        {
            if (mState != State.Started) return;
            mPosition = TimeSpan.FromMilliseconds(Duration);
            mState = State.Completed;
            if (Phone.Current.Speaker == this) Phone.Current.Speaker = null;
            mCompletion?.OnCompletion(this);
        }

        public void Pause()
        {
            // Here any state but Started makes this a silent no-op; Android treats pause in Idle,
            // Initialized, Prepared or Stopped as an invalid call.
            if (mState != State.Started) return;
            mTimer.Cancel();
            mPosition += Phone.Current.Now - mStartedAt;
            mState = State.Paused;
            if (Phone.Current.Speaker == this) Phone.Current.Speaker = null;
        }

        /// <summary>Stop before any data source is set is ignored (Android logs it).</summary>
        public void Stop()
        {
            if (mState == State.End) throw new Java.Lang.IllegalStateException("stop called after release");
            mTimer?.Cancel();
            if (Phone.Current.Speaker == this) Phone.Current.Speaker = null;
            if (mState != State.Idle && mState != State.Initialized) mState = State.Stopped;
        }

        public void Reset()
        {
            Stop();
            Path = null;
            mState = State.Idle;
        }

        public void Release()
        {
            mTimer?.Cancel();
            if (Phone.Current.Speaker == this) Phone.Current.Speaker = null;
            mState = State.End;
        }

        /// <summary>The length of an MPEG audio (layer III) file, counted frame by frame.</summary>
        static class Mp3
        {
            static readonly int[] V1Rates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
            static readonly int[] V2Rates = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
            static readonly int[] SampleRates = { 44100, 48000, 32000 };

            public static TimeSpan Length(string path)
            {
                // Only MPEG audio frames are recognised, so formats that Android plays, such as
                // AAC or Ogg, make Prepare fail here with an IOException.
                var data = File.ReadAllBytes(path);
                var i = data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3'
                    ? 10 + ((data[6] & 0x7f) << 21 | (data[7] & 0x7f) << 14 | (data[8] & 0x7f) << 7 | (data[9] & 0x7f)) : 0;
                double seconds = 0;
                var frames = 0;
                while (i + 4 <= data.Length && data[i] == 0xff && (data[i + 1] & 0xe0) == 0xe0)
                {
                    var version = (data[i + 1] >> 3) & 3;            // 3: MPEG-1, 2: MPEG-2, 0: MPEG-2.5
                    var bitrateIndex = data[i + 2] >> 4;
                    var rateIndex = (data[i + 2] >> 2) & 3;
                    if (((data[i + 1] >> 1) & 3) != 1 || version == 1 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3) break;
                    var sampleRate = SampleRates[rateIndex] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                    var bitrate = (version == 3 ? V1Rates : V2Rates)[bitrateIndex] * 1000;
                    var samples = version == 3 ? 1152 : 576;
                    i += samples / 8 * bitrate / sampleRate + ((data[i + 2] >> 1) & 1);
                    seconds += (double)samples / sampleRate;
                    frames++;
                }
                if (frames == 0) throw new Java.IO.IOException("Prepare failed.: status=0x1 (" + path + " is no mp3)");
                return TimeSpan.FromSeconds(seconds);
            }
        }
    }
}
