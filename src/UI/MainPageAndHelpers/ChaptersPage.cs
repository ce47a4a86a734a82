/*
 * Shows a picker of the chapters of one split text, previews the selected chapter, and on Continue
 * opens that chapter in the reader. Each chapter is a tuple of title (Item1, listed in the picker)
 * and body (Item2, previewed and read). The picker's selected index is used directly as the index
 * into Chapters. Continue stores the chosen chapter as Annotation.SavedText before pushing
 * TextPage.
 */
using System;
using System.Collections.Generic;
using MediaManager;
using Newtonsoft.Json.Linq;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers;

public class ChaptersPage : PELMETRAContentPage
{
    private string TextName { get; }
    private List<Tuple<string, string>> Chapters { get; }

    Picker pSents = new Picker();
    PELMETRAButton btnContinue = new("Continue") { Large = true };

    public ChaptersPage(string name, List<Tuple<string, string>> chapters) : base(true)
    {
        Chapters = chapters;
        Title = name;
        TextName = name;
        StackLayout sl = new StackLayout();
        string text = "We've split this text chapters to make it more manageable. Which chapters would you like to read?";
        if (!Licensing.HasFileReaderModule)
            text += "\r\nNote: The free version allows you to read the first chapter; you will need to purchase the \"file-reader-module\" or premium bundle to read the rest.";
        sl.AddChild(new Label { Text = text });
        for (int i = 0; i < chapters.Count; i++)
        {
            pSents.Items.Add(chapters[i].Item1);
        }
        pSents.SelectedIndexChanged += PSents_SelectedIndexChanged;
        // Subscribing before setting index 0 makes the handler run once, so the preview label
        // already holds the first chapter's text when the page opens.
        pSents.SelectedIndex = 0;
        sl.AddChild(pSents);
        btnContinue.Clicked += BtnContinue_Clicked;
        sl.AddChild(btnContinue);
        sl.AddChild(new Label { Text = "Here's the text you will read:" });
        sl.AddChild(new ScrollView { Content = lblText });
        Content = sl;
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this label already exists when the
    /// constructor puts it in the ScrollView.
    /// </summary>
    Label lblText = new Label();

    private void PSents_SelectedIndexChanged(object sender, EventArgs e)
    {
        lblText.Text = Chapters[pSents.SelectedIndex].Item2;
    }

    private async void BtnContinue_Clicked(object sender, EventArgs e)
    {
        // The chapter at index 0 is always free. Any later chapter needs the file-reader module,
        // but a user still in the free period may continue without it.
        if (pSents.SelectedIndex > 0)
        {
            if (!await CheckIfHasModuleAndShowMsgIfNot(Modules.FileReader))
                if (!Licensing.IsInFreePeriod)
                    return;
        }

        // The saved text is titled with the text name and the chapter title, for example "Novel -
        // Chapter 2", and holds that chapter's body.
        Annotation.SavedText = await SavedText.GetExistingOrCreateNew($"{TextName} - {pSents.SelectedItem}", Chapters[pSents.SelectedIndex].Item2);
        await Navigation.PushAsync(new TextPage());
    }
}
