// Stand-in for Android.Media, Android.Provider and Android.Preferences: the host plays no sound; EXIF constants; device settings from the host; default shared preferences in the host's preference files.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;

namespace Android.Media
{
    public enum AudioUsageKind
    {
        Notification = 5,
    }

    public enum AudioContentType
    {
        Sonification = 4,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage)
            {
                return this;
            }

            public Builder SetContentType(AudioContentType contentType)
            {
                return this;
            }

            public AudioAttributes Build()
            {
                return new AudioAttributes();
            }
        }
    }

    /// <summary>
    /// A no-op player: sounds are loaded and given ids, and nothing is heard.
    /// </summary>
    public class SoundPool : Java.Lang.Object
    {
        private int _lastId;

        public int Load(string path, int priority)
        {
            return Interlocked.Increment(ref _lastId);
        }

        public int Load(Android.Content.Res.AssetFileDescriptor afd, int priority)
        {
            return Interlocked.Increment(ref _lastId);
        }

        public System.Threading.Tasks.Task<int> LoadAsync(string path, int priority)
        {
            return System.Threading.Tasks.Task.FromResult(Load(path, priority));
        }

        /// <summary>
        /// Android returns a stream id, or 0 on failure. This stub returns the sound id itself, so
        /// Stop on that value gets a sound id and, like Stop everywhere here, does nothing.
        /// </summary>
        public int Play(int soundId, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            return soundId;
        }

        public void Stop(int streamId)
        {
        }

        public void Release()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                return this;
            }

            public Builder SetMaxStreams(int maxStreams)
            {
                return this;
            }

            public SoundPool Build()
            {
                return new SoundPool();
            }
        }
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const int OrientationNormal = 1;
        public const int OrientationRotate180 = 3;
        public const int OrientationRotate90 = 6;
        public const int OrientationRotate270 = 8;

        private readonly string _filePath;
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        /// <summary>
        /// Android reads the file's EXIF data when the object is made. This stub never opens the
        /// file, so GetAttribute gives null for every tag not set through SetAttribute first.
        /// </summary>
        public ExifInterface(string filePath)
        {
            _filePath = filePath;
        }

        public void SetAttribute(string tag, string value)
        {
            _attributes[tag] = value;
        }

        public string GetAttribute(string tag)
        {
            string value;
            return _attributes.TryGetValue(tag, out value) ? value : null;
        }

        /// <summary>
        /// The host cannot rewrite EXIF data; as Android does for a file it cannot write, this throws.
        /// </summary>
        public void SaveAttributes()
        {
            throw new Java.IO.IOException("ExifInterface does not support saving attributes for " + _filePath + " on this host");
        }
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor : Java.Lang.Object
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The Android id is the host's machine name.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                return name == AndroidId ? Environment.MachineName : null;
            }
        }

        public static class Global
        {
            public static string GetString(ContentResolver resolver, string name)
            {
                return name == "device_name" ? Environment.MachineName : null;
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
        }
    }
}
