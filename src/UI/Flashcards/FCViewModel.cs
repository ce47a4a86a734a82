/*
 * Holds shared state and helpers for flashcard view models, plus a plain tally class for session
 * results. Subclasses override GetContent and InitMultipleChoiceOptions to build each card side;
 * the base versions return null or do nothing. Setting MCCorrectIndex or SelectedAnswerIndex also
 * appends the value to its history list, and IsCorrectAnswerMC compares those two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards
{
  /// <summary>
  /// Counts answers and the words marked known or unknown during a session; holds no logic.
  /// </summary>
  public class FlashcardStats
  {
    public int CorrectCnt { get; set; }
    public int TotalCnt { get; set; }
    public List<string> WordsSetKnown { get; } = new List<string>();
    public List<string> WordsSetUnknown { get; } = new List<string>();
    public int CntSetKnown { get; set; }
    public int CntSetUnknown { get; set; }
  }


  public class FCViewModel
  {
    #region Props
    public enum SidesTypes { FrontBack, FrontCenterBack };
    protected const int HEADWORD_FONT_SIZE = 70;

    private string _key;
    public TorlaDex.Model.DictEntry Mde { get; set; }

    public string Key
    {
      get {
        return _key;
      }
      set {
        _key = value;
      }
    }

    public PELMETRAContentPage Parent { get; set; }

    public string Pinyin { get; set; }
    public string Tones { get; set; }

    private int _mcCorrectIndex;
    public List<int> MCCorrectIndices { get; set; } = new List<int>();

    public SidesTypes SidesType { get; set; }
    public List<string> MultipleChoiceOptions { get; set; }

    public int MCCorrectIndex
    {
      get
      {
        return _mcCorrectIndex;
      }
      set
      {
        _mcCorrectIndex = value;
        // Every assignment is recorded, so setting it twice leaves both values counted as correct.
        MCCorrectIndices.Add(value);
      }
    }

    private int _selectedAnswerIndex;
    public List<int> SelectedAnswerIndices { get; internal set; } = new List<int>();
    public int SelectedAnswerIndex
    {
      get
      {
        return _selectedAnswerIndex;
      }
      internal set
      {
        _selectedAnswerIndex = value;

        // Selections accumulate; the getter still returns only the latest one.
        SelectedAnswerIndices.Add(value);
      }
    }

    public bool IsCorrectAnswerMC()
    {
      // True when every selected index is among the correct ones, so with no selections All
      // returns true. Example: correct {2} and selected {1, 2} gives false.
      if (SelectedAnswerIndices.All(n => MCCorrectIndices.Contains(n)))
        return true;

      return false;
    }

    public bool MCGridMode { get; internal set; }

    public FCItem FCItem { get; internal set; }

    public bool CorrectAnswer { get; set; }

    public FCViewModel()
    {
    }
    #endregion

    public virtual async Task<View> GetContent(FCPage.Sides side)
    {
      return null;
    }

    public virtual async Task InitMultipleChoiceOptions(FCPage.Sides side)
    { }

    protected async Task<string> GetHskAndFreqString()
    {
      string ret;

      try
      {
        // Only frequency text is produced. Ratings of zero or below read as unknown; otherwise the
        // rating is right-aligned to two characters, so 7 becomes "Frequency:  7/100".
        if (Mde.FreqRating <= 0)
          ret = "Frequency unknown";
        else
          ret = "Frequency: " + Mde.FreqRating.ToString().PadLeft(2) + "/100";

        ret = (ret ?? "");
        return ret;
      }
      catch (Exception ex)
      {
        // Returning an empty string lets callers append the result without checks.
        Logger.LogException(ex, Logger.LogType.Error);
        return "";
      }
    }

    protected async Task OpenSamplesInReader(List<string> samples)
    {
    }

    protected void AddCtnCorrect(StackLayout slContent)
    {
      var lblCorrect = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
      lblCorrect.Text = string.Format("Correct Count = {0}", this.FCItem.CorrectAnswersCount);

      slContent.AddChild(lblCorrect);
    }

    protected void AddSamples(StackLayout slContent)
    {
      var lblSentence = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };

      // Formatted sample sentences for the key are preferred; when they have no spans, the card's
      // own stored sample is split into a sentence line and a translation line.
      if (TorlaDex.Model.SampleSentences.GetSampleSentsFormatted(Mde.Key, 5).Spans.Count > 0)
        lblSentence.FormattedText = TorlaDex.Model.SampleSentences.GetSampleSentsFormatted(Mde.Key, 5);
      else
      {
        var dsTextLine = new TorlaDex.Model.DSTextLine(this.FCItem.SampleSent);
        string ss = dsTextLine.Sent;
        ss += "\n" + dsTextLine.Translation;
        lblSentence.Text = ss;
      }

      slContent.AddChild(lblSentence);
    }
  }
}
