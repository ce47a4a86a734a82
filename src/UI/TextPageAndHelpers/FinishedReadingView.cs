/*
 * Builds the panel a TextPage shows when a text has been read to the end: a congratulations
 * heading followed by tappable link labels. Each link runs an async action against the shared
 * Annotation state and the parent page. Two links build a new text from a subset of sentence
 * indexes, store it in Annotation.SavedText, reset the parent and annotate the new text. The other
 * links hand off to the parent's vocab and exercise pages, open flashcards, or rewind to the
 * start. The parent supplies the busy indicator, dialogs and page-level operations.
 */
namespace TorlaDex.UI.TextPageAndHelpers
{
    using System;
    using TorlaDex;
    using TorlaDex.Model;
    using TorlaDex.UI.CustomControls;
    using TorlaDex.UI.Flashcards;
    using Xamarin.Forms;

    public class FinishedReadingView : Xamarin.Forms.StackLayout
    {
        public FinishedReadingView(TextPage parent)
        {
            var formattedText = new Xamarin.Forms.FormattedString();
            formattedText.Spans.Add(new Xamarin.Forms.Span() { Text = "Congratulations!", FontSize = 30 });
            formattedText.Spans.Add(new Xamarin.Forms.Span() { Text = "\r\n\r\nYou've finished reading this text - but there's probably still a lot you could learn from it. Things you might want to do now:" });
            this.AddChild(new CustomControls.PELMETRALabel() { FormattedText = formattedText });

            this.AddChild(new PELMETRASimpleLinkLabel("* Create a new text with all starred sentences from this text",
                    async () =>
                    {
                        // Only starred sentence indexes are used. If there are none, an alert is
                        // shown and the current text stays unchanged.
                        var starredSentences = Annotation.GetStarredSents();
                        if (starredSentences.Count > 0)
                        {
                            parent.BusyIndicator.Show("Loading...");
                            // SavedText is replaced before parent.Reset and AnnotateText, and the
                            // same object is then passed to AnnotateText. The busy indicator is
                            // hidden only after annotation has finished.
                            Annotation.SavedText = await Annotation.CreateNewText(starredSentences, "- Favorites");
                            parent.Reset();
                            await Annotation.AnnotateText(true, true, Annotation.SavedText, false);
                            parent.BusyIndicator.Hide();
                        }
                        else
                        {
                            await parent.DisplayAlert("No starred sentences", "You didn't star any sentences in this text!", "OK");
                        }
                    }));
            this.AddChild(new PELMETRASimpleLinkLabel("* Create a new text with all starred sentences and all sentences that contain unknown words/characters from this text",
                                   async () =>
                                   {
                                       // Any failure in loading, scanning, creating or annotating
                                       // is caught here and shown through parent.ShowErrorMessage
                                       // rather than escaping the async lambda.
                                       try
                                       {
                                           await HSK.LoadDefInst(false);
                                           // The busy indicator's ShowProgressIndicator is passed
                                           // in as a callback so the scan can report progress.
                                           // Hide is called only after the new text has been
                                           // annotated.
                                           var difficultSentences = await Annotation.GetSentsWithUnknownCharOrWord(true, parent.BusyIndicator.ShowProgressIndicator);
                                           if (difficultSentences.Count > 0)
                                           {
                                               Annotation.SavedText = await Annotation.CreateNewText(difficultSentences, "- Difficult Sentences");
                                               parent.Reset();
                                               await Annotation.AnnotateText(true, true, Annotation.SavedText, false);
                                               parent.BusyIndicator.Hide();
                                           }
                                           else
                                           {
                                               // An empty result means no sentence would show items
                                               // in the vocabulary list, so the message points the
                                               // user to the vocabulary settings.
                                               await parent.DisplayAlert("No unknown words", "Congratulations! You already seem to know all the words in this text. \r\n(If not you might want to change your vocabulary settings - we'll export all sentences that would show items in the vocabulary list here.)", "OK");
                                           }
                                       }
                                       catch (Exception ex1)
                                       {
                                           await parent.ShowErrorMessage(ex1);
                                       }
                                   }));

            this.AddChild(new PELMETRASimpleLinkLabel("* Review the vocab list for the entire text",
                    async () =>
                    {
                        await parent.ShowVocabPage();
                    }));

            // Texts with fewer than four sentences get no exercises link at all.
            if (Annotation.Sentences.Length >= 4)
            {
                this.AddChild(new PELMETRASimpleLinkLabel("* Do exercises",
                        async () =>
                        {
                            await parent.ShowExercises(true);
                        }));
            }

            this.AddChild(new PELMETRASimpleLinkLabel("* Do flashcards for this text",
                    async () =>
                    {
                        // When the check returns false, nothing further happens here.
                        var canDo = await FCPage.CheckIfCanDoAndShowMsgIfNot(parent, Annotation.SavedText);
                        if (canDo)
                        {
                            var fcPage = new FCPage(Annotation.SavedText);
                            // Navigation here is this view's own Navigation property, not the
                            // parent page's.
                            await Navigation.PushAsync(fcPage);
                        }
                    }));

            this.AddChild(new PELMETRASimpleLinkLabel("* Restart from the beginning",
                    async () =>
                    {
                        // Both the page index and the sentence index are zeroed before FlipPage,
                        // so the parent redraws from the very first sentence.
                        Annotation.CurrPageIdx = 0;
                        Annotation.CurrSentenceIdx = 0;
                        await parent.FlipPage(true, false, false);
                    }));

        }
    }
}
