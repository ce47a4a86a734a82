/*
 * Assembles the settings screen as a vertical stack of collapsible sections inside one ScrollView,
 * each wrapping a settings view that receives this page. Constructor flags choose which of the
 * General, Vocabulary, Exercises and Flashcards sections start expanded; Translations and Audio
 * always start collapsed. The Flashcards section nests a general flashcard view plus two further
 * accordions, for text-specific and review flashcards. A button leading to the feed settings page
 * is added only when RSS feeds are enabled.
 */
using System;
using FFImageLoading.Forms;
using MediaManager;
using Plugin.FilePicker;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Exercises;
using TorlaDex.UI.Flashcards;
using TorlaDex.UI.Flashcards.Config;
using TorlaDex.UI.MainPageAndHelpers;
using TorlaDex.UI.MainPageAndHelpers.RSSFeed;
using TorlaDex.UI.SettingsPages;
using TorlaDex.UI.VocabListAndHelpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex.UI.SettingsPages;

public class SettingsPage : PELMETRAContentPage
{
    private ScrollView sv;

    private StackLayout slMain = new StackLayout();
    public SettingsPage(bool openGeneral = false, bool openVocab = false, bool openExercises = false, bool openFlashcards = false)
        : base(true)
    {
        Title = "Settings";
        BackgroundColor = Color.Black;

        // The ScrollView must exist before the sections, because the Vocabulary, Audio, Exercises
        // and Flashcards accordions take it as an argument; General and Translations do not.
        sv = new ScrollView { Content = slMain };

        int pad = 5;
        slMain.AddChild(new PELMETRAAccordion(new GeneralSettingsView(this) { Padding = pad }, "General", openGeneral));
        slMain.AddChild(new PELMETRAAccordion(new TranslationSettingsView(this) { Padding = pad }, "Translations"));
        slMain.AddChild(new PELMETRAAccordion(new VocabSettingsView(this) { Padding = pad }, "Vocabulary", openVocab, false, sv));
        slMain.AddChild(new PELMETRAAccordion(new AudioSettingsView(this) { Padding = pad }, "Audio", false, false, sv));
        slMain.AddChild(new PELMETRAAccordion(new ExercisesSettingsView(this) { Padding = pad }, "Exercises", openExercises, false, sv));

        StackLayout sl = new StackLayout { BackgroundColor = Color.Black };
        sl.AddChild(new FCSettingsGeneralView(this) { Padding = pad });
        // Both inner accordions start expanded, so opening Flashcards shows all of its settings at
        // once.
        sl.AddChild(new PELMETRAAccordion(new FCSettingsTextView(this) { Padding = pad }, "Text-specific Flashcards", true, true));
        sl.AddChild(new PELMETRAAccordion(new FCSettingsReviewView(this) { Padding = pad }, "Review Flashcards", true, true));
        var eFC = new PELMETRAAccordion(sl, "Flashcards", openFlashcards, false, sv);
        slMain.AddChild(eFC);

        if (Settings.ShowRSSFeeds)
        {
            var btnFeeds = new PELMETRAButton("Links Settings") { Large = true };
            btnFeeds.Clicked += BtnFeeds_Clicked;
            slMain.AddChild(btnFeeds);
        }

        Content = sv;
    }

    private async void BtnFeeds_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new FeedSettingsPage());
    }
}
