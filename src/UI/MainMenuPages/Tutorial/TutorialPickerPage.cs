/*
 * Offers one button per tutorial topic. Each button pushes a new TutorialPage outside setup mode,
 * with no skip button and filtered to that topic. Because such a page pops itself after its last
 * entry, the user returns here.
 */
using TorlaDex.UI.CustomControls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages.Tutorial
{
    public class TutorialPickerPage : PELMETRAContentPage
    {
        public TutorialPickerPage() : base(true)
        {
            BackgroundColor = Globals.DS_BLUE;
            Title = "Tutorials";
            StackLayout sl = new StackLayout() { VerticalOptions = LayoutOptions.Center };

            PELMETRAButton btn = new PELMETRAButton("Complete Tutorial") { Large = true };
            // With Tutorials.All, TutorialPage keeps every entry of the tutorial file, whatever
            // its type.
            btn.PELMETRAClicked += async (o, e) => await Navigation.PushAsync(new TutorialPage(false, false, Tutorials.All));
            sl.AddChild(btn); // Show Export Tutorial as part of AllTutorials

            btn = new PELMETRAButton("Texts List Tutorial") { Large = true };
            btn.PELMETRAClicked += async (o, e) => await Navigation.PushAsync(new TutorialPage(false, false, Tutorials.Intro));
            sl.AddChild(btn);

            btn = new PELMETRAButton("Reader Tutorial") { Large = true };
            btn.PELMETRAClicked += async (o, e) => await Navigation.PushAsync(new TutorialPage(false, false, Tutorials.Text));
            sl.AddChild(btn);

            btn = new PELMETRAButton("Flashcards Tutorial") { Large = true };
            btn.PELMETRAClicked += async (o, e) => await Navigation.PushAsync(new TutorialPage(false, false, Tutorials.Flashcards));
            sl.AddChild(btn);

            btn = new PELMETRAButton("Exercises Tutorial") { Large = true };
            btn.PELMETRAClicked += async (o, e) => await Navigation.PushAsync(new TutorialPage(false, false, Tutorials.Exercises));
            sl.AddChild(btn);

            btn = new PELMETRAButton("Export/Import") { Large = true };
            // Export entries are also included in the complete tutorial; this button shows only
            // those entries.
            btn.PELMETRAClicked += async (o, e) => await Navigation.PushAsync(new TutorialPage(false, false, Tutorials.Export));
            sl.AddChild(btn);

            Content = sl;
        }
    }
}
