/*
 * Shows a blue banner, 50 units high, that prompts the user to review what they just read. It is a
 * three-column grid with an exercise icon on the left, a centred message and a flashcards icon on
 * the right. The message text comes from the Licensing flags, which can add a line about a trial
 * or an expired trial. The left icon runs the owner's callback when exercises are allowed, and the
 * right icon opens flashcards for Annotation.SavedText after a check; either icon opens the
 * premium page when not allowed. Tapping the banner itself only shows a hint toast.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.TextPageAndHelpers
{
    public class ReviewReminderView : CustomControls.PELMETRAContentView
    {
        /// <summary>
        /// Callback from the owning page, run by StartExercises only when Licensing.CanDoExercises
        /// is true.
        /// </summary>
        System.Action OnStartExc { get; }

        /// <summary>
        /// The whole build runs inside a try, so a failure is logged under ".ctor" and not thrown
        /// to the caller. In that case the banner can be left without content.
        /// </summary>
        public ReviewReminderView(UI.CustomControls.PELMETRAContentPage parent, System.Action onStartExercises, List<int> sentencesToDo)
        {
            try
            {
                BackgroundColor = Globals.DS_BLUE;
                OnStartExc = onStartExercises;
                ParentPage = parent;
                HeightRequest = 50;

                var btnSkip = new CustomControls.PELMETRABlackWhiteButton("Skip", true)
                {

                };
                btnSkip.Clicked += BtnSkip_Clicked;

                // The two Auto columns size to the 32x32 icons, and the Star column gives the
                // message label all the remaining width.
                var grid = CustomControls.PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Auto, GridLength.Star, GridLength.Auto });
                grid.SetMargin(10, -1, 10, -1);

                var cImg = new CachedImage
                {
                    Source = "exercise.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 32,
                    WidthRequest = 32
                };
                cImg.SetTapRecognizer(new Action(() => { StartExercises(); }));
                grid.AddChild(cImg, 0);

                grid.VerticalOptions = LayoutOptions.FillAndExpand;
                grid.HorizontalOptions = LayoutOptions.FillAndExpand;

                string txt = string.Format("Time to review what you read!");
                // The free period takes priority over every module check. Otherwise a second line
                // is added only when at least one of the two modules is not owned. Example:
                // exercises owned, flashcards not owned and CanDoFlashcards false gives "Time to
                // review what you read!\r\nFlashcards trial expired".
                if (Licensing.IsInFreePeriod)
                {
                    txt = "Time to review what you read!" + "\r\n" + Licensing.PremiumFreeUntilMsg;
                }
                else if (!Licensing.HasExercisesModule || !Licensing.HasFlashcardsModule)
                {
                    if (Licensing.HasExercisesModule)
                    {
                        if (Licensing.CanDoFlashcards) txt += "\r\nFlashcards free trial";
                        else txt += "\r\nFlashcards trial expired";
                    }
                    else if (Licensing.HasFlashcardsModule)
                    {
                        if (Licensing.CanDoExercises) txt += "\r\nExercises free trial";
                        else txt += "\r\nExercises trial expired";
                    }
                    else
                    {
                        // When neither module is owned, one line reports the trial state of both
                        // modules together.
                        if (Licensing.CanDoFlashcards && Licensing.CanDoExercises)
                            txt += "\r\nFree trial";
                        else if (Licensing.CanDoExercises)
                            txt += "\r\nExercises free trial - flashcards trial expired";
                        else if (Licensing.CanDoFlashcards)
                            txt += "\r\nFlashcards free trial - exercises trial expired";
                        else txt += "\r\nPremium - free trial expired";
                    }
                }

                var lbl = new CustomControls.PELMETRALabel(txt)
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White
                };

                // Tapping the banner outside the icons only explains which icon does what. It does
                // not start anything.
                this.SetTapRecognizer(new Action(() =>
                {
                    CustomControls.PELMETRAToast.Show("Tap the icon on the left for exercises, right for flashcards", true);
                }));
                grid.AddChild(lbl, 1);

                var cImgFC = new CachedImage
                {
                    Source = "flashcards_darkmode.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 32,
                    WidthRequest = 32
                };
                // The async call is wrapped in an Action so the tap recognizer can start the
                // flashcards flow.
                cImgFC.SetTapRecognizer(new Action(async () => { await DoFlashcards(); }));
                grid.AddChild(cImgFC, 2);

                Content = grid;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, ".ctor");
            }
        }

        /// <summary>
        /// Uses a two-stage gate: first the licence flag, then FCPage.CheckIfCanDoAndShowMsgIfNot
        /// for the current saved text. That check may show its own message. If either stage fails,
        /// the premium page is pushed instead of the flashcards page.
        /// </summary>
        async Task DoFlashcards()
        {
            bool canDoIt = Licensing.CanDoFlashcards;
            if (canDoIt)
                canDoIt = await Flashcards.FCPage.CheckIfCanDoAndShowMsgIfNot(ParentPage, Annotation.SavedText);

            if (canDoIt)
                await ParentPage.Navigation.PushAsync(new Flashcards.FCPage(Annotation.SavedText));
            else
                await ParentPage.Navigation.PushAsync(new MainMenuPages.PremiumVersionPage());
        }

        private void BtnSkip_Clicked(object sender, EventArgs e)
        {
            // Skip only hides the banner; it stays in its parent layout.
            this.IsVisible = false;
        }

        /// <summary>
        /// Uses the same licence gate as flashcards but with no per-text check. The premium page
        /// push here is not awaited.
        /// </summary>
        private void StartExercises()
        {
            if (Licensing.CanDoExercises)
                OnStartExc.Invoke();
            else
                ParentPage.Navigation.PushAsync(new MainMenuPages.PremiumVersionPage());
        }
    }
}
