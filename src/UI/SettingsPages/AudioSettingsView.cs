/*
 * Builds a black settings panel for audio: how often a sentence plays, a speed per play, a
 * debug-only dialect choice, an Android-only playback-method toggle, a recordings toggle and a
 * button that deletes downloaded audio. Most controls write straight back to the static Settings
 * when changed. The repetition picker drives the speed section: a change stores the count and
 * rebuilds one speed row per play inside slAudioSpeeds. On Android the playback-method checkbox
 * enables or disables the repetition picker.
 */
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.SettingsPages
{
    public class AudioSettingsView : ContentView
    {
        private PELMETRAContentPage ParentPage;
        private Picker pAudioReps = new Picker();
        private StackLayout slAudioSpeeds = new StackLayout();

        private bool initalising = true;

        public AudioSettingsView(PELMETRAContentPage parentPage)
        {
            initalising = true;

            BackgroundColor = Xamarin.Forms.Color.Black;

            ParentPage = parentPage;

            StackLayout sl = new StackLayout();

            Grid g = CustomControls.PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto);
            g.Children.Add(new PELMETRASettingsLabel { Text = "Play audio (for a sentence)", VerticalOptions = LayoutOptions.Center });
            pAudioReps.Items.Add("1x");
            pAudioReps.Items.Add("2x");
            pAudioReps.Items.Add("3x");
            // Maps the stored count 1 to 3 onto index 0 to 2, e.g. a count of 2 selects "2x"; the
            // handler is attached afterwards, so this initial selection neither writes back nor
            // rebuilds the speed rows.
            pAudioReps.SelectedIndex = Settings.AudioPlayCnt - 1;
            pAudioReps.SelectedIndexChanged += PAudioReps_SelectedIndexChanged;
            g.AddChild(pAudioReps, 1);
            sl.Children.Add(g);

            // The container is placed before it is filled, so later rebuilds replace only its
            // children and the rows keep their position in the panel.
            sl.Children.Add(slAudioSpeeds);
            ShowAudioSpeedPickers();

            if (Settings.DeveloperOrDebug)
            {
                Grid gLang = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto);
                gLang.Children.Add(new PELMETRASettingsLabel { Text = "Dialect", VerticalOptions = LayoutOptions.Center });

                Picker pLang = new Picker();
                pLang.Items.Add("Mandarin (Mainland)");
                pLang.Items.Add("Mandarin (Taiwan)");
                pLang.Items.Add("Cantonese");
                // The selected index is cast to and from AudioDialects, so the item order here
                // must line up with that enum.
                pLang.SelectedIndex = (int)Settings.AudioDialect;
                pLang.SelectedIndexChanged += async (o, e2) =>
                {
                    Settings.AudioDialect = (Settings.AudioDialects)pLang.SelectedIndex;
                };

                gLang.Children.Add(pLang, 1, 0);
                gLang.Children.Add(new PELMETRAInfoButton("The app is made for studying Mandarin - some people might find it helpful for Cantonese, but use at your own risk.", ParentPage), 2, 0);

                sl.Children.Add(gLang);
            }

            if (Globals.OnAndriod)
            {
                // Applies the current method setting before the checkbox exists; off Android the
                // repetition picker is never disabled.
                XableAudioRepsPicker();
                // The box shows the inverse of UseNewAudioMethod and the callback inverts it back;
                // after playing a sample it reapplies the picker state, and a reset to "1x" fires
                // the selection handler, storing a count of 1 and rebuilding the speed rows.
                var chkMethod = new PELMETRACheckBox("Use alternative method for playing audio", "If audio isn't working try changing this value - audio should play upon checking/unchecking the box (keep the setting where it works/sounds best). If none of both settings work please check the FAQ.",
                    !Settings.UseNewAudioMethod, ParentPage, async (val) =>
                    {
                        Settings.UseNewAudioMethod = !val;
                        await Audio.PlaySampleSentence();
                        XableAudioRepsPicker();
                    });
                sl.Children.Add(chkMethod);
            }

            var chkMP3 = new PELMETRACheckBox("Use recordings where available", "For HSK sentences audio recordings are partially available. Turn off to always use Google Text-to-speech. All recordings are in Mainland Mandarin (Putonghua).",
                Settings.UseMP3WhereAvailable, ParentPage, (val) =>
                {
                    Settings.UseMP3WhereAvailable = val;
                });
            sl.Children.Add(chkMP3);


            PELMETRAButton bDelMP3 = new PELMETRAButton("Clear downloaded audio files")
            {
                Large = true
            };
            bDelMP3.Clicked += (o, e) =>
            {
                try
                {
                    // Deletes the folder and everything in it; any failure, such as the folder not
                    // existing, is only logged and no toast appears.
                    System.IO.Directory.Delete(Settings.MP3FilesPath, true);
                    PELMETRAToast.Show("Downloaded audio files cleared.");
                }
                catch (System.Exception xe)
                {
                    Logger.LogException(xe, Logger.LogType.Error);
                }
            };
            sl.Children.Add(bDelMP3);

            initalising = false;
            Content = sl;

        }

        /// <summary>
        /// Enables the repetition picker only with the new audio method; otherwise it forces the
        /// selection to one play.
        /// </summary>
        private void XableAudioRepsPicker()
        {
            pAudioReps.IsEnabled = Settings.UseNewAudioMethod;
            if (!Settings.UseNewAudioMethod)
            {
                pAudioReps.SelectedIndex = 0;
            }
        }

        private void PAudioReps_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 to 2 becomes a count of 1 to 3.
            Settings.AudioPlayCnt = pAudioReps.SelectedIndex + 1;
            ShowAudioSpeedPickers();
        }

        private void ShowAudioSpeedPickers()
        {
            // Rows are rebuilt from scratch each time, so the number of rows always follows
            // AudioPlayCnt.
            slAudioSpeeds.Children.Clear();

            for (int i = 1; i <= Settings.AudioPlayCnt; i++)
            {
                // A copy is needed because the loop variable is shared across iterations; without
                // it every handler would see the value after the loop ends.
                int idx = i;

                Grid g2 = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto);

                // For example, play 1 is labelled "Speed" and play 3 "Speed 3. time".
                string tmp =  idx > 1 ? " " + idx.ToString() + ". time" : "";
                g2.Children.Add(new PELMETRASettingsLabel { Text = "Speed" + tmp, VerticalOptions = LayoutOptions.Center });

                Picker pAudioSpeed = new Picker();
                // Item order must match the AudioSpeeds values, since the index is cast to that
                // enum when reading and writing.
                pAudioSpeed.Items.Add(Settings.AudioSpeeds.Slow.ToString());
                pAudioSpeed.Items.Add(Settings.AudioSpeeds.Medium.ToString());
                pAudioSpeed.Items.Add(Settings.AudioSpeeds.Fast.ToString());
                pAudioSpeed.Items.Add(Settings.AudioSpeeds.Native.ToString());
                pAudioSpeed.SelectedIndex = (int)Settings.GetAudioSpeed(idx);
                pAudioSpeed.SelectedIndexChanged += async (o, e2) =>
                {
                    // Stores the speed for this row's play number only, then plays a sample so the
                    // change can be heard.
                    Settings.SetAudioSpeed(idx, (Settings.AudioSpeeds)pAudioSpeed.SelectedIndex);
                    await Audio.PlaySampleSentence();
                };

                g2.Children.Add(pAudioSpeed, 1, 0);
                g2.Children.Add(new PELMETRAInfoButton("Audio is based upon Google Text-to-speech, which unfortunately doesn't give us full control over the speed. If you want speed even slower than what \"slow\" does, you can reduce the Google Text-to-speech speed in your Settings app (this will affect TTS-speed in other apps too).", ParentPage), 2, 0);

                slAudioSpeeds.Children.Add(g2);
            }
        }
    }
}
