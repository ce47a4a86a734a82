/*
 * Builds the views and multiple-choice options for a word flashcard. GetContent first loads the
 * entry's data from the database, then draws the back, center or front side into one centered
 * StackLayout. Depending on the card's type, the front shows either the headword or the
 * definition. For the front side, InitMultipleChoiceOptions puts the headword at a random slot
 * among four answers and fills the other slots with distractors drawn from words near the entry's
 * frequency rating. Drawing errors are logged rather than thrown, so a partly filled layout can
 * still be returned.
 */
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace TorlaDex.UI.Flashcards
{
  public class WordFCViewModel : FCViewModel
  {
    private FCMode Mode { get; set; }

    public WordFCViewModel(TorlaDex.Model.DictEntry mde, FCItem fcItem,
      FCMode mode, PELMETRAContentPage parent)
    {
      this.Mde = mde;
      this.Key = mde.Key;

      this.FCItem = fcItem;
      this.Mode = mode;

      this.Parent = parent;

      this.MultipleChoiceOptions = new List<string>();
    }

    public override async Task<View> GetContent(FCPage.Sides side)
    {
      var slContent = new StackLayout();
      slContent.VerticalOptions = LayoutOptions.Center;

      try
      {
        await Mde.GetEntriesFromDB(true);

        if (side == FCPage.Sides.Back)
          await DrawBackSide(slContent);
        else if (side == FCPage.Sides.Center)
          DrawCenterSide(slContent);
        else
          DrawFrontSide(slContent);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, Logger.LogType.Error);
      }

      return slContent;
    }

    private void DrawFrontSide(StackLayout slContent)
    {
      try
      {
        // A card that tests from the key shows the tappable headword; any other type shows the
        // formatted definition instead.
        if (this.FCItem.GetFCType() == FCSettings.FlashcardsType.TestFromKey)
        {
          slContent.AddChild(new ScrollView()
          {
            Content = GetKeyLabel(),
            VerticalOptions = LayoutOptions.Center
          });
        }
        else
        {
          var lblDef = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
          lblDef.FormattedText = DictView.GetFormattedEntry(Mde, false, true, false);

          slContent.AddChild(new ScrollView()
          {
            Content = lblDef,
            VerticalOptions = LayoutOptions.Center
          });
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, Logger.LogType.Error);
      }
    }

    private void DrawCenterSide(StackLayout slContent)
    {
      try
      {
        var lblCentralKey = new PELMETRALabel(Key)
        {
          FontSize = HEADWORD_FONT_SIZE,
          VerticalOptions = LayoutOptions.Center,
          HorizontalOptions = LayoutOptions.Center,
          HorizontalTextAlignment = TextAlignment.Center,
          VerticalTextAlignment = TextAlignment.Center
        };

        slContent.AddChild(lblCentralKey);

        var lblDef = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
        lblDef.FormattedText = DictView.GetFormattedEntry(Mde, true, true, false);
        slContent.AddChild(lblDef);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, Logger.LogType.Error);
      }
    }

    private PELMETRALabel GetKeyLabel()
    {
      var lblKey = new PELMETRALabel()
      {
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        FormattedText = new FormattedString(),
        Text = Key,
        FontSize = GetHeadwordFontSize(Key)
      };

      // Tapping the headword asks the entry to speak, passing the owning page.
      lblKey.SetTapRecognizer(() =>
      {
        Mde.Speak(Parent);
      });

      return lblKey;
    }

    private async Task DrawBackSide(StackLayout slContent)
    {
      try
      {
        var lblDef = new PELMETRALabel() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };

        lblDef.FormattedText = DictView.GetFormattedEntry(Mde, true, false, false);

        var spans = lblDef.FormattedText.Spans;
        Span s = new Span();

        string hskAndFreqString = await GetHskAndFreqString();
        // Two line breaks separate the frequency line from the definition text.
        s.Text = "\r\n\r\n" + hskAndFreqString;

        spans.Add(s);

        // The headword goes above the definition, and the correct-answer count appears only in
        // debug mode.
        slContent.AddChild(GetKeyLabel());
        slContent.AddChild(lblDef);

        if (Globals.InDebugMode)
          AddCtnCorrect(slContent);

        AddSamples(slContent);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, Logger.LogType.Error);
      }
    }

    int GetHeadwordFontSize(string key)
    {
      int reduce = 7;

      // Shrinks the headword by 7 points per length band: up to 4 characters stays 70, 5–6 gives
      // 63, 7–8 gives 56, 9–10 gives 49, and longer keys get 42.
      if (key.Length <= 4)
        return HEADWORD_FONT_SIZE;
      if (key.Length <= 6)
        return HEADWORD_FONT_SIZE - reduce;
      if (key.Length <= 8)
        return HEADWORD_FONT_SIZE - (reduce * 2);
      if (key.Length <= 10)
        return HEADWORD_FONT_SIZE - (reduce * 3);

      return HEADWORD_FONT_SIZE - (reduce * 4);
    }

    public async override Task InitMultipleChoiceOptions(FCPage.Sides side)
    {
      try
      {
        if (side == FCPage.Sides.Front)
          await SetWordOptions();
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, Logger.LogType.Error);
      }

      // Exactly four options are expected after setup, and any other count is only logged. The
      // list is not cleared here, so options are meant to be built once per view model.
      if (MultipleChoiceOptions.Count != 4)  // side front contains 4 options and MCCorrectIndex
        Logger.LogError("WTF?", false);

    }

    private async Task SetWordOptions()
    {
      var rnd = new Random(DateTime.Now.Millisecond);
      // Picks the correct slot from 0 to 3; the MCCorrectIndex setter also records it in
      // MCCorrectIndices.
      int correctAnswerIndex = rnd.Next(4);
      MCCorrectIndex = correctAnswerIndex;

      int addedTotal = 0;
      var options = GetWordOptions();

      for (int i = 0; i < 4; i++)
      {
        if (correctAnswerIndex == i)
        {
          MultipleChoiceOptions.Add(Key);
          addedTotal++;
        }
        else
        {
          // Get random distractors until we have 3, which makes 4 with Key
          string option;

          // Draws repeatedly until the candidate is new, differs from the key and is not blank.
          // The loop can only end if the pool holds at least three such distinct words.
          do
          {
            option = options[Globals.GetRandomInt(options.Count - 1)];
          } while (MultipleChoiceOptions.Contains(option) || option == Key || string.IsNullOrWhiteSpace(option));

          MultipleChoiceOptions.Add(option);
        }
      }
    }

    private List<string> GetWordOptions()
    {
      var list = Globals.MiniDict.GetWordsForType(Mde.MainWordType);
      // Keeps words rated no more than 5 below the entry, or any amount above it. For example, a
      // rating of 40 keeps words rated 35 or higher.
      var sameFreqRating = list.Where(n => n.Item2 >= Mde.FreqRating - 5);

      // When a pool has 5 or fewer words, it falls back first to the whole word-type list and then
      // to the global frequency list.
      if (sameFreqRating.Count() > 5)
      {
        return sameFreqRating.Select(n => n.Item1).ToList();
      }
      else if (list.Count > 5)
        return list.Select(n => n.Item1).ToList();
      else
        return Globals.MiniDict.FrequencyList;
    }
  }
}
