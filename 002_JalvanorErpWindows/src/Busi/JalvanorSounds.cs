/*
 * Plays short button and warning sounds through NAudio, keeping one output device and one reader
 * in static fields shared by every method here. Each button method creates the device on first use
 * and subscribes OnPlaybackStopped, loads a reader only when none is held, then calls Play.
 * PlayWarning first tears down any current device and reader, so the warning file replaces
 * whatever was loaded. When playback ends, OnPlaybackStopped disposes both and clears the fields,
 * so the next call rebuilds them. Paths resolve against the working directory's Sounds folder, a
 * missing file makes a call do nothing, and every exception is swallowed.
 */
using NAudio.Wave;
using System.IO;

namespace Jalvanor.Erp.Windows.Busi
{
    public static class JalvanorSounds
    {
        /// <summary>
        /// Created lazily by the play methods and set back to null by OnPlaybackStopped or
        /// PlayWarning.
        /// </summary>
        private static WaveOutEvent OutputDevice;
        /// <summary>
        /// Reader bound to OutputDevice through Init. Whichever method sets it first decides which
        /// file plays until it is reset.
        /// </summary>
        private static AudioFileReader AudioFile;

        public static void PlayButtonSound_1()
        {
            // Any exception here, from opening the file to starting the device, is swallowed, so
            // callers never see a sound failure.
            try
            {
                var soundPath = Path.Combine("Sounds", "button_001.mp3");
                // A missing sound file is not an error. The method returns before touching the
                // shared device.
                if (!File.Exists(soundPath)) return;

                if (OutputDevice == null)
                {
                    OutputDevice = new WaveOutEvent();
                    // The handler is subscribed only when a device is created, so each device
                    // instance carries exactly one subscription.
                    OutputDevice.PlaybackStopped += OnPlaybackStopped;
                }

                // Only the first sound loaded is bound to the device; until playback stops and
                // both are reset, later button calls replay that file whatever sound was asked for.
                if (AudioFile == null)
                {
                    AudioFile = new AudioFileReader(soundPath);
                    OutputDevice.Init(AudioFile);
                }
                OutputDevice.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as PlayButtonSound_1, for button_002.mp3.
        /// </summary>
        public static void PlayButtonSound_2()
        {
            try
            {
                var soundPath = Path.Combine("Sounds", "button_002.mp3");
                if (!File.Exists(soundPath)) return;
                if (OutputDevice == null)
                {
                    OutputDevice = new WaveOutEvent();
                    OutputDevice.PlaybackStopped += OnPlaybackStopped;
                }

                if (AudioFile == null)
                {
                    AudioFile = new AudioFileReader(soundPath);
                    OutputDevice.Init(AudioFile);
                }
                OutputDevice.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as PlayButtonSound_1, for button_003.mp3.
        /// </summary>
        public static void PlayButtonSound_3()
        {
            try
            {
                var soundPath = Path.Combine("Sounds", "button_003.mp3");
                if (!File.Exists(soundPath)) return;

                if (OutputDevice == null)
                {
                    OutputDevice = new WaveOutEvent();
                    OutputDevice.PlaybackStopped += OnPlaybackStopped;
                }

                if (AudioFile == null)
                {
                    AudioFile = new AudioFileReader(soundPath);
                    OutputDevice.Init(AudioFile);
                }
                OutputDevice.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as PlayButtonSound_1, for button_004.mp3.
        /// </summary>
        public static void PlayButtonSound_4()
        {
            try
            {
                var soundPath = Path.Combine("Sounds", "button_004.mp3");
                if (!File.Exists(soundPath)) return;

                if (OutputDevice == null)
                {
                    OutputDevice = new WaveOutEvent();
                    OutputDevice.PlaybackStopped += OnPlaybackStopped;
                }

                if (AudioFile == null)
                {
                    AudioFile = new AudioFileReader(soundPath);
                    OutputDevice.Init(AudioFile);
                }
                OutputDevice.Play();
            }
            catch
            {
            }
        }

        public static void PlayWarning()
        {
            try
            {
                var soundPath = Path.Combine("Sounds", "warning.wav");
                if (!File.Exists(soundPath)) return;

                // The warning pre-empts whatever is loaded. The handler is detached before
                // disposal, so a late stop event from the old device cannot dispose the device and
                // reader created just below.
                if (AudioFile != null)
                {
                    if (OutputDevice != null)
                    {
                        OutputDevice.PlaybackStopped -= OnPlaybackStopped;
                        OutputDevice.Dispose();
                        OutputDevice = null;
                    }
                    // If a reader is held without a device, only the reader is dropped here.
                    AudioFile.Dispose();
                    AudioFile = null;
                }

                if (OutputDevice == null)
                {
                    OutputDevice = new WaveOutEvent();
                    OutputDevice.PlaybackStopped += OnPlaybackStopped;
                }

                if (AudioFile == null)
                {
                    AudioFile = new AudioFileReader(soundPath);
                    OutputDevice.Init(AudioFile);
                }
                OutputDevice.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when a device stops. It disposes and nulls both shared fields so the next play call
        /// starts from scratch with its own file. If the device is already null, it returns without
        /// touching the reader.
        /// </summary>
        private static void OnPlaybackStopped(object sender, StoppedEventArgs args)
        {
            try
            {
                if (OutputDevice == null) return;
                OutputDevice.Dispose();
                OutputDevice = null;
                if (AudioFile == null) return;

                AudioFile.Dispose();
                AudioFile = null;
            }
            catch
            {

            }
        }
    }
}
