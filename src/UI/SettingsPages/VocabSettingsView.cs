/*
 * Lets the user edit vocabulary settings. Two options are written straight to Settings; the
 * vocabulary-list filters (unknown characters, frequency cut-off, unknown frequency, HSK level,
 * not in HSK) are stored together in Settings.VocabOptions. Every filter control funnels into
 * SetVocabOptions, which reads all controls and writes the whole options object back, so each
 * control must hold its current value. Checkbox changes call it directly. Picker changes go
 * through SettingsValueChanged, which the initialising flag blocks while the constructor loads the
 * saved options.
 */
using System;
using MediaManager;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainPageAndHelpers;
using TorlaDex.UI.VocabListAndHelpers;
using Xamarin.Forms;

namespace TorlaDex.UI.SettingsPages;

public class VocabSettingsView : ContentView
{
    public VocabSettingsView(PELMETRAContentPage parentPage)
    {
        // Set first so that picker SelectedIndexChanged events raised while the pickers are filled
        // and loaded are ignored. The constructor clears it at the end, once every control holds
        // the saved value.
        initialising = true;
        BackgroundColor = Color.Black;
        StackLayout sl = new StackLayout();

        sl.AddChild(new PELMETRACheckBox("When a word is set as known, set all characters in the word as known too",
            "If you know a lot of words without knowing the characters(e.g.you learned by hearing or Pinyin) you might want to set this to turn this off",
            Settings.SetCharsKnownAtSetWordKnown,
            parentPage,
            (val) => { Settings.SetCharsKnownAtSetWordKnown = val; }));

        sl.AddChild(new PELMETRACheckBox("Hide dictionary entries for alternate readings",
            "This hides entries for alternate readings that are not used in the current sentence (e.g. if 好 is read as \"hǎo\" in the text, the entry for \"hào\" will be hidden). Entries will only be hidden in HSK Sentences (as in other texts the reading is not 100% accurate).",
            Settings.HideUselessDictEntries,
            parentPage,
            (val) => { Settings.HideUselessDictEntries = val; }));

        sl.Children.Add(new PELMETRASettingsLabel { Text = "In the vocabulary lists, show words...", VerticalOptions = LayoutOptions.Center });
        // This replaces the placeholder created by the field initializer. The lambda ignores the
        // value passed in and rereads every control instead.
        swCharUnknown = new PELMETRACheckBox("containing unknown characters",
            "If you know lots of words in spoken Chinese but few characters, you may want to turn this off.", Settings.VocabOptions.IncludeUnknownChars,
            parentPage, (val) => { SetVocabOptions(); });
        sl.Children.Add(swCharUnknown);
        StackLayout slFreq = new StackLayout { Orientation = StackOrientation.Horizontal };
        swFreq = new PELMETRACheckBox("with frequency below", "", Settings.VocabOptions.ByFreq, parentPage, (val) => { SetVocabOptions(); });
        slFreq.Children.Add(swFreq);

        // Items run from 100 down to 1, so index i means frequency 100 - i: index 0 is "100" and
        // index 99 is "1".
        for (int i = 100; i > 0; i--)
        {
            cmbFreq.Items.Add($"{i}");
        }
        slFreq.Children.Add(cmbFreq);

        cmbFreq.SelectedIndexChanged += SettingsValueChanged;

        sl.Children.Add(slFreq);

        swFreqUnknown = new PELMETRACheckBox("with unknown frequency", "Frequency is unknown for some, mostly rare, words - thus we recommend turning this on.",
            Settings.VocabOptions.IncludeUnknownFreq, parentPage, (val) => { SetVocabOptions(); });
        sl.Children.Add(swFreqUnknown);

        StackLayout slHSK = new StackLayout { Orientation = StackOrientation.Horizontal };
        swHSK = new PELMETRACheckBox("at or above HSK", "", Settings.VocabOptions.ByHSK, parentPage, (val) => { SetVocabOptions(); });
        slHSK.Children.Add(swHSK);
        cmbHSK.Items.Clear();
        // Items "Level 1" to "Level 6" sit at indices 0 to 5, so the index is the HSK level minus
        // one.
        for (int i = 1; i <= 6; i++)
        {
            cmbHSK.Items.Add($"Level {i}");
        }
        slHSK.Children.Add(cmbHSK);

        cmbHSK.SelectedIndexChanged += SettingsValueChanged;

        sl.Children.Add(slHSK);

        swNotInHSK = new PELMETRACheckBox("not in HSK",
            "HSK Levels 1-6 cover most of the words relevant for beginners and intermediate learners, so words not in HSK will mostly be difficult words",
            Settings.VocabOptions.IncludeNotInHSK, parentPage, (val) => { SetVocabOptions(); });
        sl.Children.Add(swNotInHSK);

        VocabOptions v = Settings.VocabOptions;
        // This is the inverse of the item order: a saved MaxFreq of 80 selects index 20, whose
        // item reads "80".
        cmbFreq.SelectedIndex = 100 - v.MaxFreq;
        // A saved MinHSK of 3 selects index 2, shown as "Level 3".
        cmbHSK.SelectedIndex = v.MinHSK - 1;
        swCharUnknown.IsChecked = v.IncludeUnknownChars;
        swFreq.IsChecked = v.ByFreq;
        swHSK.IsChecked = v.ByHSK;
        swFreqUnknown.IsChecked = v.IncludeUnknownFreq;

        Content = sl;
        initialising = false;
    }

    /// <summary>
    /// True only while the constructor runs; SettingsValueChanged reads it.
    /// </summary>
    private bool initialising;
    /// <summary>
    /// These are placeholders; the constructor replaces each checkbox with a labelled one whose
    /// callback calls SetVocabOptions.
    /// </summary>
    private PELMETRACheckBox swCharUnknown = new PELMETRACheckBox("", "", false);
    private PELMETRACheckBox swFreq = new PELMETRACheckBox("", "", false);
    private PELMETRACheckBox swFreqUnknown = new PELMETRACheckBox("", "", false);
    private PELMETRACheckBox swHSK = new PELMETRACheckBox("", "", false);
    private PELMETRACheckBox swNotInHSK = new PELMETRACheckBox("", "", false);
    private PELMETRAPicker cmbFreq = new PELMETRAPicker();
    private PELMETRAPicker cmbHSK = new PELMETRAPicker();

    private void SetVocabOptions()
    {
        var v = Settings.VocabOptions;
        v.ByFreq = swFreq.IsChecked;
        v.ByHSK = swHSK.IsChecked;
        v.IncludeUnknownFreq = swFreqUnknown.IsChecked;
        v.IncludeUnknownChars = swCharUnknown.IsChecked;

        // Converts indices back to values: index 20 gives MaxFreq 80, and index 2 gives MinHSK 3.
        // With nothing selected (index -1) these would be 101 and 0.
        v.MaxFreq = 100 - cmbFreq.SelectedIndex;
        v.MinHSK = cmbHSK.SelectedIndex + 1;

        v.IncludeNotInHSK = swNotInHSK.IsChecked;

        // Writes the object back through the setter, so the change reaches Settings even if the
        // getter returns a copy.
        Settings.VocabOptions = v;
    }

    private void SettingsValueChanged(object sender, EventArgs e)
    {
        if (!initialising)
        {
            SetVocabOptions();
        }
    }
}
