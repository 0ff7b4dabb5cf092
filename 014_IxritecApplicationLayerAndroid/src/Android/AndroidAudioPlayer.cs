/*
 * Plays short notification sounds through an Android SoundPool. InitAsync must run first: for each
 * built-in sound it copies the resource embedded in the Ixritec.ApplicationLayer assembly into the
 * personal folder if no file is there yet, loads that file into the pool and records the pool id
 * under the file name. Play then looks the name up and posts the pool call to the UI context, and
 * Stop ends the stream that the latest Play started.
 */
using Ixritec.ApplicationLayer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using Android.Media;
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Android.Android
{
    class AndroidAudioPlayer : IAudioPlayer
    {
        // Available audio files (lower case please)
        private const string ScannerSuccessAudioFile = "scanner_success.wav";
        private const string ScannerNotIdentifiedAudioFile = "scanner_notInFilter.wav";
        private const string ScannerNotFoundAudioFile = "scanner_notFound.wav";

        private readonly SoundPool _soundPool;
        private readonly Dictionary<string, int> _availableResources;

        /// <summary>
        /// Holds the stream id of the latest Play. Each Play overwrites it, so only the latest
        /// stream can be stopped, and Stop clears it.
        /// </summary>
        private int? _soundId;

        internal AndroidAudioPlayer()
        {
            var audioAttributes = new AudioAttributes.Builder()
                 .SetUsage(AudioUsageKind.Notification)
                 .SetContentType(AudioContentType.Sonification)
                 .Build();

            _soundPool = new SoundPool.Builder()
                           .SetAudioAttributes(audioAttributes)
                           .Build();

            _availableResources = new Dictionary<string, int>();
        }

        public async Task Play(string audioFileName, int count = 1)
        {
            ApplicationSessionContext.Instance.PostInUiContext(() =>
            {
                // A name that InitAsync did not load is ignored without error.
                if (_availableResources.TryGetValue(audioFileName, out var soundId))
                {
                    // SoundPool's loop argument counts repeats, so a count of 3 gives a loop of 2
                    // and three plays in all. A count of 0 or less still plays once.
                    _soundId = _soundPool.Play(soundId, 1f, 1f, 1, Math.Max(count - 1, 0), 1f);
                }
            });
        }

        public void Stop()
        {
            if (_soundId.HasValue)
            {
                _soundPool.Stop(_soundId.Value);
                _soundId = null;
            }
        }

        /// <summary>
        /// Must run before Play. A second call throws, because Dictionary.Add rejects names that
        /// are already loaded.
        /// </summary>
        internal async Task InitAsync()
        {
            // Get all audio files
            var builtInSounds = new List<string>()
            {
                ScannerNotFoundAudioFile,
                ScannerNotIdentifiedAudioFile,
                ScannerSuccessAudioFile,
            };

            var appDocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            if (!Directory.Exists(appDocumentsPath))
            {
                Directory.CreateDirectory(appDocumentsPath);
            }

            // copy to file system (as you have to play files from file system)
            foreach (var builtInSound in builtInSounds)
            {
                // The sound is loaded from this path even when no embedded stream was found and
                // nothing was copied.
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), builtInSound);

                if (!File.Exists(path))
                {
                    var stream = GetStream(builtInSound);
                    if (stream != null)
                    {
                        await CopyStreamToFileAsync(path, stream).ConfigureAwait(false);
                    }
                }

                // load sound pool
                _availableResources.Add(builtInSound, await _soundPool.LoadAsync(path, 1).ConfigureAwait(false));
            }
        }

        private static async Task CopyStreamToFileAsync(string path, Stream stream)
        {
            await using (var fileStream = File.Create(path))
            {
                await stream.CopyToAsync(fileStream).ConfigureAwait(false);
            }
        }

        private Stream GetStream(string audioFileName)
        {
            var assembly = Assembly.Load(new AssemblyName("Ixritec.ApplicationLayer"));
            // Single throws unless exactly one resource name ends with the given file name.
            var resourceFileName = assembly.GetManifestResourceNames().Single(x => x.EndsWith(audioFileName));
            return assembly.GetManifestResourceStream(resourceFileName);
        }
    }
}
