/*
 * Builds the settings panel for exercises, where each control writes its value straight into
 * ExerciseSettings as soon as it changes. Two pickers set the block size in sentences and in
 * pages, and checkboxes set the Pinyin display and the five exercise types. A shared check stops
 * the last enabled exercise type from being switched off. Any change shows a note that it takes
 * effect from the next block.
 */
using FFImageLoading.Forms;
using TorlaDex;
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
  public class ExercisesSettingsView : PELMETRAContentView
  {
    /// <summary>
    /// Each checkbox starts from its stored setting, so the panel reflects the current values when
    /// it opens.
    /// </summary>
    PELMETRACheckBox swSM = new PELMETRACheckBox("Do sentence matching exercises", ExerciseSettings.DoSentenceMatchingExercises);
    PELMETRACheckBox swMW = new PELMETRACheckBox("Do find the missing word exercises", ExerciseSettings.DoMissingWordExercises);
    PELMETRACheckBox swAss = new PELMETRACheckBox("Do exercises for assembling a sentence from words/characters", ExerciseSettings.DoAssembleSentenceExercises);
    PELMETRACheckBox swTypePy = new PELMETRACheckBox("Do Pinyin typing exercises", ExerciseSettings.DoPinyinTypingExercises);
    PELMETRACheckBox swTC = new PELMETRACheckBox("Do Character typing exercises (Chinese keyboard required!)", ExerciseSettings.DoHanziTypingExercises);

    PELMETRASettingsLabel lblChanged = new PELMETRASettingsLabel()
    {
      Text = "Changes will be applied starting from the next block of exercises",
      Margin = new Thickness(0, 10, 0, 0)
    };


    public ExercisesSettingsView(PELMETRAContentPage parent)
    {
      ParentPage = parent;
      BackgroundColor = Color.Black;

      StackLayout layout = new StackLayout();

      // Hidden until a control changes, and then it stays visible for the life of the view.
      lblChanged.IsVisible = false;

      Grid blocksizeGrid = PELMETRAGrid.GetColumnsGrid(new GridLength[]
      {
        GridLength.Star,
        GridLength.Auto,
        PELMETRA.PELMETRAGridLength.Auto,
        PELMETRA.PELMETRAGridLength.Auto
      });
      blocksizeGrid.AddChild(new PELMETRASettingsLabel()
      {
        Text = "Do exercises for blocks of",
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.End
      });

      Picker pSentenceblocksize = new Picker();

      pSentenceblocksize.Items.Add("5");
      pSentenceblocksize.Items.Add("10");
      pSentenceblocksize.Items.Add("15");
      pSentenceblocksize.Items.Add("20");
      // Only 5, 10, 15 and 20 have a matching item; any other stored value leaves the picker with
      // no selection.
      switch (ExerciseSettings.ExerciseIntervalSent)
      {
        case 5:
          pSentenceblocksize.SelectedIndex = 0;
          break;
        case 10:
          pSentenceblocksize.SelectedIndex = 1;
          break;
        case 15:
          pSentenceblocksize.SelectedIndex = 2;
          break;
        case 20:
          pSentenceblocksize.SelectedIndex = 3;
          break;
      }

      pSentenceblocksize.SelectedIndexChanged += PBlocksize_SelectedIndexChanged;
      blocksizeGrid.AddChild(pSentenceblocksize, 1, 0);
      blocksizeGrid.AddChild(new Label() { Text = "sentences", TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 2, 0);
      PELMETRAInfoButton btnInfo = new PELMETRAInfoButton("Info", "This applies when you're not reading in \"full-page mode\" (i.e. one sentence at a time).", ParentPage);
      blocksizeGrid.AddChild(btnInfo, 3, 0);
      layout.AddChild(blocksizeGrid);

      Grid pageBlocksizeGrid = PELMETRAGrid.GetColumnsGrid(new GridLength[]
{
        GridLength.Star,
        GridLength.Auto,
        PELMETRA.PELMETRAGridLength.Auto,
        PELMETRA.PELMETRAGridLength.Auto
});
      pageBlocksizeGrid.AddChild(new PELMETRASettingsLabel()
      {
        Text = "Do exercises for blocks of",
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.End
      });

      Picker pPageBlocksize = new Picker();

      pPageBlocksize.Items.Add("1");
      pPageBlocksize.Items.Add("2");
      pPageBlocksize.Items.Add("3");
      // Items are "1" to "3", so the index is the interval minus one, e.g. an interval of 2
      // selects index 1, and choosing index 2 later stores 3.
      pPageBlocksize.SelectedIndex = ExerciseSettings.ExerciseIntervalPage - 1;
      pPageBlocksize.SelectedIndexChanged += (o, e) =>
      {
        ExerciseSettings.ExerciseIntervalPage = pPageBlocksize.SelectedIndex + 1;
      };
      pPageBlocksize.SelectedIndexChanged += (o, e) =>
      {
        lblChanged.IsVisible = true;
      };

      pageBlocksizeGrid.AddChild(pPageBlocksize, 1, 0);
      pageBlocksizeGrid.AddChild(new Label() { Text = "pages", TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 2, 0);
      PELMETRAInfoButton btnPageInfo = new PELMETRAInfoButton("Info", "This applies only when you're reading in \"full-page mode\".", ParentPage);
      pageBlocksizeGrid.AddChild(btnPageInfo, 3, 0);
      layout.AddChild(pageBlocksizeGrid);

      Grid pinyiGrid = PELMETRAGrid.GetColumnsGrid(new GridLength[]
      {
        GridLength.Star,
        GridLength.Auto
      });

      PELMETRACheckBox swPinyin = new PELMETRACheckBox("Always show Pinyin in exercises", ExerciseSettings.AlwaysShowPinyin);
      pinyiGrid.AddChild(swPinyin, 0, 0);
      pinyiGrid.AddChild(new PELMETRAInfoButton("Info", "We recommend trying to solve exercises in characters, even if you can't understand all the characters it'll be good practice.", ParentPage), 1, 0);
      swPinyin.Checked += (o, e) =>
      {
        ExerciseSettings.AlwaysShowPinyin = swPinyin.IsChecked;
      };
      swPinyin.Checked += (o, e) =>
      {
        lblChanged.IsVisible = true;
      };
      layout.AddChild(pinyiGrid);

      List<PELMETRACheckBox> changeHandledSwitches = new List<PELMETRACheckBox>();
      // We need to ensure at least one type of exercises is active
      Func<PELMETRACheckBox, Task<bool>> canSet = async (sw) =>
      {
        int typesAvailable = 0;
        if (ExerciseSettings.DoSentenceMatchingExercises) typesAvailable++;
        if (ExerciseSettings.DoMissingWordExercises) typesAvailable++;
        if (ExerciseSettings.DoAssembleSentenceExercises) typesAvailable++;
        if (ExerciseSettings.DoPinyinTypingExercises) typesAvailable++;
        if (ExerciseSettings.DoHanziTypingExercises) typesAvailable++;

        if (typesAvailable <= 1 && !sw.IsChecked)
        {
          await ParentPage.DisplayAlert("Error", "You can't disable all types of exercises", "OK");
          sw.IsChecked = true;
          return false;
        }

        return true;
      };

      layout.AddChild(new PELMETRASettingsLabel() { Text = "Easy exercises:" });
      swSM.Checked += async (o, e) =>
      {
        // When canSet refuses, the setting is forced to true rather than taking the box's state.
        ExerciseSettings.DoSentenceMatchingExercises = await canSet(swSM) ? swSM.IsChecked : true;
      };
      swSM.Checked += (o, e) =>
      {
        lblChanged.IsVisible = true;
      };
      layout.AddChild(swSM);
      changeHandledSwitches.Add(swSM);

      layout.AddChild(new PELMETRASettingsLabel() { Text = "Medium exercises:" });
      swMW.Checked += async (o, e) =>
      {
        ExerciseSettings.DoMissingWordExercises = await canSet(swMW) ? swMW.IsChecked : true;
      };
      swMW.Checked += (o, e) =>
      {
        lblChanged.IsVisible = true;
      };
      layout.AddChild(swMW);
      changeHandledSwitches.Add(swSM);
      swAss.Checked += async (o, e) =>
      {
        ExerciseSettings.DoAssembleSentenceExercises = await canSet(swAss) ? swAss.IsChecked : true;
      };
      swAss.Checked += (o, e) =>
      {
        lblChanged.IsVisible = true;
      };
      layout.AddChild(swAss);
      changeHandledSwitches.Add(swSM);

      layout.AddChild(new PELMETRASettingsLabel() { Text = "Difficult exercises:" });
      swTypePy.Checked += async (o, e) =>
      {
        ExerciseSettings.DoPinyinTypingExercises = await canSet(swTypePy) ? swTypePy.IsChecked : true;
      };
      swTypePy.Checked += (o, e) =>
      {
        lblChanged.IsVisible = true;
      };
      layout.AddChild(swTypePy);
      changeHandledSwitches.Add(swSM);
      swTC.Checked += async (o, e) =>
      {
        ExerciseSettings.DoHanziTypingExercises = await canSet(swTC) ? swTC.IsChecked : true;
      };
      swTC.Checked += (o, e) =>
      {
        lblChanged.IsVisible = true;
      };
      layout.AddChild(swTC);
      changeHandledSwitches.Add(swSM);

      layout.AddChild(lblChanged);

      Content = layout;
    }

    private void PBlocksize_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Parses the text of the chosen item, so picking "15" stores 15.
      ExerciseSettings.ExerciseIntervalSent = int.Parse((sender as Picker).SelectedItem.ToString());
      lblChanged.IsVisible = true;
    }
  }
}
