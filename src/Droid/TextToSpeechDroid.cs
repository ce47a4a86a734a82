/*
 * Speaks text aloud in Simplified Chinese through Android's text-to-speech engine and asks to use
 * Google's engine package. The constructor creates the engine and runs Init, which selects the
 * Google package if it is installed and otherwise offers a store link to install it. Speak stores
 * the text in toSpeak. If an engine exists it sets the rate and speaks at once; if not, it builds
 * a new engine and the text is spoken from OnInit once initialisation succeeds. Completion
 * callbacks that carry this class's utterance id raise OnCompleted, unless Paused is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.OS;
using Android.Speech.Tts;
using Android.Widget;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.TextToSpeechDroid))]
namespace TorlaDex.Droid {

    public class TextToSpeechDroid : Java.Lang.Object, IAudioPlayer, TextToSpeech.IOnInitListener, TextToSpeech.IOnUtteranceCompletedListener {
        public Action OnCompleted { get; set; }
        public bool Paused { get; set; }

        /// <summary>
        /// Tags every request so EndUtterance can match completions. It is passed directly on API
        /// 21 and later, and through key on older versions.
        /// </summary>
        string UTTERANCE_ID = "HRTTSID2";

        /// <summary>
        /// Parameter map for the pre-21 Speak overload; the "utteranceId" entry makes the
        /// completion callback report UTTERANCE_ID.
        /// </summary>
        protected Dictionary<string, string> key;
        const string googleTtsPackage = "com.google.android.tts";
        const string picoPackage = "com.svox.pico";
        protected TextToSpeech speaker;
        /// <summary>
        /// Kept in a field because, when the engine is newly created, speaking happens later from
        /// OnInit rather than inside Speak.
        /// </summary>
        protected string toSpeak;
        int sentenceIndex;

        public TextToSpeechDroid() {
            key = new Dictionary<string, string>();
            key.Add("utteranceId", UTTERANCE_ID);

            // Passing this as the init listener means OnInit runs once the engine is ready, and it
            // then calls Speak().
            speaker = new TextToSpeech(MainActivity.TheInstance.ApplicationContext, this);
            speaker.SetOnUtteranceCompletedListener(this);

            // Must follow the assignment above, because Init calls SetEngineByPackageName on
            // speaker.
            Init();
        }

        /// <summary>
        /// Always returns true; it does not report whether speech actually started or whether
        /// Chinese is available.
        /// </summary>
        public bool Speak(string text, float speed) {
            toSpeak = text;

            if (speaker == null) {

                Android.Content.Context context = MainActivity.TheInstance.ApplicationContext;
                speaker = new TextToSpeech(context, this);
                speaker.SetSpeechRate(speed);
                speaker.SetOnUtteranceCompletedListener(this);

            } else {

                speaker.SetSpeechRate(speed);
                // The task is not awaited, so this method returns before the engine call;
                // exceptions are caught and logged inside Speak().
                Speak();

            }

            return true;
        }

        /// <summary>
        /// Clears Paused so that this utterance's completion raises OnCompleted. Only Available or
        /// CountryAvailable for Chinese lets speech go ahead; any other result shows a toast
        /// instead.
        /// </summary>
        protected async Task Speak() {
            try {
                Paused = false;

                var result = speaker.IsLanguageAvailable(Locale.Chinese);
                if (!result.Equals(Android.Speech.Tts.LanguageAvailableResult.Available) && !result.Equals(Android.Speech.Tts.LanguageAvailableResult.CountryAvailable)) {
                    Toast.MakeText(MainActivity.TheInstance.ApplicationContext, "Please install Chinese language Google text to speech on your device", ToastLength.Long).Show();
                } else {
                    speaker.SetLanguage(Locale.SimplifiedChinese);
                    var s = MainActivity.MyAudioManager;
                    var bundle = new Bundle();
                    // API 21 and later use the overload taking a Bundle and an utterance id; older
                    // versions use the HashMap overload, and warning 618 about its deprecation is
                    // suppressed. Flush drops anything still queued.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 21) {
                        speaker.Speak(toSpeak, QueueMode.Flush, null, UTTERANCE_ID);
                    } else {
                        #pragma warning disable 618
                        speaker.Speak(toSpeak, QueueMode.Flush, key);
                        #pragma warning restore 618
                    }
                }
            } catch (Exception ex) {
                Logger.LogException("Speak Droid", ex, Logger.LogType.Error, "Speak");
            }
        }

        /// <summary>
        /// Returns false and shows the install prompt when the Google package is missing, leaving
        /// the engine on its default.
        /// </summary>
        public bool Init() {
            if (!IsPackageInstalled(MainActivity.MyPackageManager, googleTtsPackage)) {
                InstallGoogleTTS();
                return false;
            }

            speaker.SetEngineByPackageName(googleTtsPackage);
            return true;
        }

        /// <summary>
        /// The positive button opens the store page for the Google TTS package; the negative one
        /// only shows a toast. Any exception from showing the alert is swallowed.
        /// </summary>
        static void InstallGoogleTTS() {
            try {
                PELMETRAAlert.ShowAlert("Install Google TTS", "You need to install Google text-to-speech for this to work. Please make sure you're connected to the internet.",
                    () => {
                        var uri = Android.Net.Uri.Parse("market://details?id=com.google.android.tts");
                        MainActivity.TheInstance.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, uri));
                    },
                    () => {
                        Toast.MakeText(MainActivity.TheInstance.ApplicationContext, "Audio won't work until you install this", ToastLength.Long).Show();
                    },
                    "Install now",
                    "Later");
            } catch (Exception) { }
        }

        /// <summary>
        /// Android's GetPackageInfo throws when the package is absent, so any exception is treated
        /// as not installed.
        /// </summary>
        static bool IsPackageInstalled(Android.Content.PM.PackageManager pm, string packageName) {

            try {
                if (pm.GetPackageInfo(packageName, 0) == null) {
                    return false;
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Speaks toSpeak only when initialisation reports Success; otherwise nothing is spoken.
        /// </summary>
        public async void OnInit(OperationResult status) {
            if (status.Equals(OperationResult.Success)) {
                await Speak();
            }
        }

        public void Stop() {
            try {
                speaker?.Stop();
            } catch (Exception ex) {
                Logger.LogException(ex, Logger.LogType.Error, "Stop");
            }
        }

        public void OnUtteranceCompleted(string utteranceId) {
            EndUtterance(utteranceId);
        }

        /// <summary>
        /// Ignores completions with other ids, and Paused suppresses the callback even for a
        /// matching id.
        /// </summary>
        void EndUtterance(string utteranceId) {
            if (UTTERANCE_ID == utteranceId && !Paused) {
                OnCompleted?.Invoke();
            }
        }
    }
}
