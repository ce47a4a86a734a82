/*
 * Builds the exercises screen: either it starts a block of exercises straight away or it first
 * shows a menu for choosing which sentences to practise, with a purchase view when exercises are
 * not licensed. Each constructor decides the path by whether it creates an ExercisesMainView, and
 * OnAppearing later checks that field to pick the path. The three menu buttons replace the view
 * and call Start, which places it in the grid and begins at exercise 0. InitMenu builds the
 * toolbar menu, and it has more items on the selection screen than during exercises.
 */
using TorlaDex.UI;
using TorlaDex.UI.CustomControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using PELMETRA = TorlaDex.UI.CustomControls;

namespace TorlaDex.UI.Exercises
{
  public class ExercisesPage : PELMETRAContentPage
  {
    // MAIN GRID
    Grid gMain = new Grid();
    /// <summary>
    /// Stays null when the third constructor is called with showSelection true, and that null is
    /// what makes OnAppearing show the selection menu.
    /// </summary>
    ExercisesMainView vExercises;

    private Action OnClosed { get; }
    private List<int> SentencesToDo { get; }

    PELMETRAComboButton cbMenu = new PELMETRAComboButton();

    private bool exercisesStarted;

    public ExercisesPage(Action onClosed) : base(true)
    {
      vExercises = new ExercisesMainView(this, onClosed);
    }

    public ExercisesPage(Action onClosed, List<int> sentencesToDo) : base(true)
    {
      vExercises = new ExercisesMainView(this, onClosed, sentencesToDo);
    }

    public ExercisesPage(Action onClosed, List<int> sentencesToDo, bool showSelection) : base(true)
    {
      // With showSelection true no view is made here, and the list and callback are kept so the
      // button handlers can build the view later.
      if (!showSelection)
        vExercises = new ExercisesMainView(this, onClosed, sentencesToDo);

      OnClosed = onClosed;
      SentencesToDo = sentencesToDo;
    }

    protected override async void OnAppearing()
    {
      base.OnAppearing();

      // OnAppearing also fires when a pushed page (tutorial, settings, feedback) is popped, so
      // once exercises have started the page is not rebuilt and the running block is not reset.
      if (exercisesStarted)
        return;

      Title = "Exercises for " + Annotation.TextTitle;

      BackgroundColor = Settings.BackgroundColor;

      Content = gMain;

      // Tutorial clears its setting before pushing the page, so the tutorial is pushed at most
      // once.
      await Tutorial();

      gMain.Children.Clear();

      // In this case exercisesStarted stays false, so the check runs again the next time the page
      // appears.
      if (!Licensing.CanDoExercises)
      {
        ExercisesMainView vPurchase = new ExercisesMainView(this, null);
        gMain.AddChild(vPurchase);
        return;
      }

      // Type patterns are false for null, so this is true exactly when a constructor already
      // created the view.
      if (vExercises is ExercisesMainView)
      {
        await Start(false);
        InitMenu();
      }
      else
      {
        // The grid is replaced, so the Content set above is assigned again at the end.
        gMain = PELMETRAGrid.GetRowsGrid(new GridLength[]
        {
          GridLength.Star,
          GridLength.Auto
        });

        StackLayout layout = new StackLayout()
        {
          VerticalOptions = LayoutOptions.Center
        };

        string headerText = "For which sentences do you want to do exercises?";
        if (!(Licensing.HasModule(Modules.Exercises) ||
          Licensing.IsInFreePeriod))
          headerText += ExercisesMainView.FreeItemsLeftText();

        layout.AddChild(new PELMETRALabel(headerText)
        {
          FontSize = 20,
          CentralHorizontalAlignment = true,
          VerticalOptions = LayoutOptions.Center
        });

        StackLayout buttonMenu = new StackLayout();

        string btnStandardTxt = "The last ";
        if(Settings.FullPageMode)
        {
          // Caps the count at pages read so far, e.g. CurrPageIdx 0 with an interval of 2 gives
          // "The last 1 pages".
          btnStandardTxt += $"{Math.Min(Annotation.CurrPageIdx + 1, ExerciseSettings.ExerciseIntervalPage)} pages";
        }
        else
        {
          btnStandardTxt += $"{Math.Min(Annotation.CurrSentenceIdx + 1, ExerciseSettings.ExerciseIntervalSent)} sentences";
        }

        // Warns when fewer items than one block have been read and the reader is not on the last
        // item, e.g. sentence 4 of 20 with an interval of 10 (4 < 10, index 3 < 19).
        if ((Settings.FullPageMode &&
          Annotation.CurrPageIdx + 1 < ExerciseSettings.ExerciseIntervalPage && 
          Annotation.CurrPageIdx < Annotation.Pages.Count - 1) ||
          (!Settings.FullPageMode &&
          Annotation.CurrSentenceIdx + 1 < ExerciseSettings.ExerciseIntervalSent && 
          Annotation.CurrSentenceIdx < Annotation.Sentences.Length - 1))
          layout.AddChild(new PELMETRALabel("\r\nWe recommend reading more of this text before you do exercises")
          {
            CentralHorizontalAlignment = true,
            VerticalOptions = LayoutOptions.Center
          });

        gMain.AddChild(layout);

        PELMETRAMainMenuButton btnStandard = new PELMETRAMainMenuButton(btnStandardTxt);
        buttonMenu.AddChild(btnStandard);
        btnStandard.Clicked += BtnStandard_Clicked;

        PELMETRAMainMenuButton btnStarred = new PELMETRAMainMenuButton("Starred sentences");
        buttonMenu.AddChild(btnStarred);
        btnStarred.Clicked += BtnStarred_Clicked;

        PELMETRAMainMenuButton btnRandom = new PELMETRAMainMenuButton("Random sentences (up to current)");
        buttonMenu.AddChild(btnRandom);
        btnRandom.Clicked += BtnRandom_Clicked;

        gMain.AddChild(buttonMenu, 1, 0);
        // The overview flag adds the dictionary switch and End Session items to the menu.
        InitMenu(true);
      }

      Content = gMain;
    }

    private async Task Tutorial()
    {
      if (Settings.ShowExercisesTutorial)
      {
        Settings.ShowExercisesTutorial = false;
        await Navigation.PushAsync(new MainMenuPages.Tutorial.TutorialPage(false, true, MainMenuPages.Tutorial.Tutorials.Exercises, MainMenuPages.Tutorial.Tutorials.Undefined, null));
        // Turn off the flashcard tutorial display so it doesn't get shown the next time the user visits it
        Settings.ShowFCTutorial = false;
      }
    }

    private async void BtnRandom_Clicked(object sender, EventArgs e)
    {
      vExercises = new ExercisesMainView(this, OnClosed);
      await Start();
    }

    private async void BtnStarred_Clicked(object sender, EventArgs e)
    {
      List<int> sentencesToDo = new List<int>();
      // Collects the indices, not the sentences, of every starred sentence in the current text, in
      // text order.
      for (int i = 0; i < Annotation.Sentences.Length; i++)
      {
        if (Model.StarredSentsList.DefInst.IsInListSync(Annotation.Sentences[i]))
          sentencesToDo.Add(i);
      }

      if (sentencesToDo.Count == 0)
      {
        await DisplayAlert("Error", "You haven't starred any sentences in this text", "OK");
      }
      else
      {
        if (sentencesToDo.Count < 5)
          PELMETRAToast.Show($"You've only starred {sentencesToDo.Count} sentences in this text, so this will be a short block of exercises", false);

        vExercises = new ExercisesMainView(this, OnClosed, sentencesToDo);
        await Start();
      }
    }

    private async void BtnStandard_Clicked(object sender, EventArgs e)
    {
      // Uses the list given to the constructor, which may be null.
      vExercises = new ExercisesMainView(this, OnClosed, SentencesToDo);
      await Start();
    }

    private async Task Start(bool selectionShown = true)
    {
      gMain.Children.Clear();
      // Swaps whatever is showing (selection menu or earlier view) for the current exercises view.
      gMain.AddChild(vExercises);

      if (Licensing.CanDoExercises)
      {
        InitMenu();
        // Init is called only when the view has no exercises queued yet.
        if (vExercises.ExercisesToDo == null || vExercises.ExercisesToDo.Count == 0)
          vExercises.Init(selectionShown);

        // Set before the await so that pages pushed during exercises do not trigger a rebuild in
        // OnAppearing.
        exercisesStarted = true;
        await vExercises.Start(0);
      }
      else
      {
        await ShowPremiumMsg(Modules.Exercises, "Premium Feature");
      }
    }
    private void InitMenu(bool isOverview = false)
    {
      try
      {
        // The menu items are rebuilt on every call, and any exception is logged rather than passed
        // on, so a menu failure does not stop the page.
        PELMETRAMenuItem mFeedback = new PELMETRAMenuItem("report", "Feedback", async () =>
        {
          var page = new TextPageAndHelpers.FeedbackEmailPage(TextPageAndHelpers.FeedbackType.Exercises);
          await Navigation.PushAsync(page);
        });

        PELMETRAMenuItem mSettings = new PELMETRAMenuItem("mm_settings", "Settings", async () =>
        {
          await Navigation.PushAsync(new SettingsPages.SettingsPage(
            openGeneral: false,
            openVocab: false,
            openExercises: true,
            openFlashcards: false
                      ));
        });

        PELMETRAMenuItem mEnd = new PELMETRAMenuItem("exit", "End Session", async () =>
        {
          // Null-conditional because the selection screen has no exercises view yet.
          vExercises?.ShowOverview();
        });

        PELMETRATradSimplMenuItem mTradSimpl = new PELMETRATradSimplMenuItem(this, async () => await SwitchDictionary());

        InitMenu(mTradSimpl, mSettings, mFeedback);

        if (isOverview)
          cbMenu.Init(true, this, gMain, mTradSimpl, mSettings, mFeedback, mEnd);
        else
          cbMenu.Init(true, this, gMain, mSettings, mFeedback);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, Logger.LogType.Error, "InitMenu");
      }
    }
  }
}
