/*
 * Builds a settings panel where the user picks a native language, how translations are shown and,
 * when Settings.DeveloperOrDebug is set, which dictionary is used; each picker writes its choice
 * straight into Settings when it changes. The language list comes from a tab-separated asset of
 * names and codes, and which rows are visible is recomputed from Settings.SystemLanguage and
 * Settings.TransType by the two visibility helpers. The constructor must create gInfo,
 * pShowTransType, gShowTransDetails and gDict before those helpers run, since they set IsVisible
 * on them. Changing the dictionary may ask for a download and puts the old choice back if that is
 * declined or fails.
 */
using TorlaDex.Model;
using TorlaDex.Model.Annotator;
using TorlaDex.UI.CustomControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.SettingsPages
{
    public class TranslationSettingsView : ContentView
    {
        TorlaDex.UI.CustomControls.PELMETRAContentPage ParentPage;

        PELMETRAPicker pSysLang = new PELMETRAPicker();
        Grid gShowTransDetails, gDict, gInfo;
        PELMETRAPicker pShowTransType = new PELMETRAPicker(), pShowTransDetails = new PELMETRAPicker();
        PELMETRASettingsLabel lblTransDetails = new PELMETRASettingsLabel() { Text = "in", VerticalOptions = LayoutOptions.Center };
        StackLayout slMain = new StackLayout();
        /// <summary>
        /// Maps each display name (first column of the asset) to its language code;
        /// PSysLang_SelectedIndexChanged uses it to turn the picked text back into a code.
        /// </summary>
        Dictionary<string, string> GTLanguagesByName = new Dictionary<string, string>();

        /// <summary>
        /// Positions must match the Dicts values, because picker indices are cast to and from
        /// Dicts.
        /// </summary>
        List<string> dictList = new List<string>() { "CEDict (English)", "HanDeDict (German)", "CFDict (French)" };
        PELMETRAPicker pDict = new PELMETRAPicker();

        public TranslationSettingsView(PELMETRAContentPage parentPage)
        {
            ParentPage = parentPage;
            BackgroundColor = Color.Black;
            try
            {
                var grid = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Auto, PELMETRAGridLength.Star });
                grid.Children.Add(new PELMETRASettingsLabel() { VerticalOptions = LayoutOptions.Center, Text = "Your native language:" });


                // Each line must hold a name, a tab and a code; a line without a tab makes
                // Split(...)[1] throw, and the outer catch then logs it and leaves the language
                // row off the page.
                string[] GTLangs = AssetFile.ReadLines("GTLanguages.txt");
                for (int i = 0; i < GTLangs.Length; i++)
                {
                    string curName = GTLangs[i].Split('\t')[0];
                    string curCode = GTLangs[i].Split('\t')[1];
                    // A repeated name makes Add throw, which also ends the loop through the outer
                    // catch.
                    GTLanguagesByName.Add(curName, curCode);
                    try
                    {
                        // Appends the title-cased native name, e.g. "German" with code "de"
                        // becomes "German (Deutsch)"; codes CultureInfo rejects keep the plain
                        // name.
                        var lang = new CultureInfo(curCode);
                        var ti = lang.TextInfo;
                        curName += " (" + ti.ToTitleCase(lang.NativeName) + ")";
                    }
                    catch (Exception) {; }
                    pSysLang.Items.Add(curName);
                    // Picker index i lines up with file line i because each line adds exactly one
                    // item.
                    if (Settings.SystemLanguage == curCode)
                        pSysLang.SelectedIndex = i;
                }

                // Attached only after the initial selection, so loading the stored language does
                // not run the handler.
                pSysLang.SelectedIndexChanged += PSysLang_SelectedIndexChanged;
                grid.AddChild(pSysLang, 1, 0);
                slMain.Children.Add(grid);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }


            gInfo = PELMETRAGrid.GetColumnsGrid(GridLength.Star, PELMETRAGridLength.Auto);
            gInfo.AddChild(new PELMETRASettingsLabel() { VerticalOptions = LayoutOptions.Center, Text = "Show translations to native language:" });
            gInfo.AddChild(new PELMETRAInfoButton("Info", "Sentences can be translated via Google Translate into any of the languages in this list. Quality of Google Translations to your native language may be lower than that of translations to English.", ParentPage), 1);
            slMain.AddChild(gInfo);

            pShowTransType.Items.Add("Never");
            pShowTransType.Items.Add("Instead of English");
            pShowTransType.Items.Add("In addition to English");
            // The item order must match the TransTypes values 0 to 2.
            pShowTransType.SelectedIndex = (int)Settings.TransType;
            pShowTransType.SelectedIndexChanged += PShowTrans_SelectedIndexChanged;
            slMain.AddChild(pShowTransType);

            // Hides the info row and the translation-type picker when the language code is exactly
            // "en".
            ResetTransTypeVisibility();

            gShowTransDetails = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Auto, GridLength.Star);

            gShowTransDetails.AddChild(lblTransDetails);
            pShowTransDetails.Items.Add("dictionary & sentence translation");
            pShowTransDetails.Items.Add("sentence translation only");
            pShowTransDetails.SelectedIndex = (int)Settings.TransDetail;
            pShowTransDetails.SelectedIndexChanged += PShowTransDetails_SelectedIndexChanged;
            gShowTransDetails.AddChild(pShowTransDetails, 1);

            slMain.AddChild(gShowTransDetails);



            gDict = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Star);

            // gDict is created either way, so ResetTransDetailsVisibility can set its visibility
            // even when it is not on the page.
            if (Settings.DeveloperOrDebug)
            {
                gDict.Children.Add(new PELMETRASettingsLabel() { VerticalOptions = LayoutOptions.Center, Text = "Dictionary" });

                pDict.ItemsSource = dictList;
                pDict.SelectedIndex = (int)Settings.CurrDict;
                pDict.SelectedIndexChanged += PDict_SelectedIndexChanged;

                gDict.Children.Add(pDict, 1, 0);
                slMain.Children.Add(gDict);

            }

            // Must come after gShowTransDetails and gDict are both assigned.
            ResetTransDetailsVisibility();
            Content = new ScrollView { Content = slMain };
        }


        /// <summary>
        /// The new choice is stored before anything else and oldDict is kept for RevertDict. If the
        /// dictionary is not installed, an index above 0 asks to download it and reverts on Cancel
        /// or on failure, while index 0 builds its database from CreateSQLiteDBCCCE without asking;
        /// if it is installed, Globals.MiniDict is rebuilt on a worker thread behind the busy
        /// indicator.
        /// </summary>
        private async void PDict_SelectedIndexChanged(object sender, EventArgs e)
        {
            Dicts oldDict = Settings.CurrDict;
            Settings.CurrDict = (Dicts)(pDict.SelectedIndex);
            if (!Settings.DictInstalled)
            {
                if (pDict.SelectedIndex > 0)
                {
                    bool download = await ParentPage.DisplayAlert("Download required",
            "This dictionary is not installed yet - a download of ~40mb is required. Download now?", "Download", "Cancel");
                    if (download)
                    {
                        ParentPage.BusyIndicator.Show("Downloading...");
                        FileCEDict fC = new FileCEDict();
                        if (!await fC.DownloadDictAndCreateSQLiteDB(ParentPage))
                        {
                            await ParentPage.DisplayAlert("Error", "The file could not be downloaded or installed. Please make sure you're connected to the internet.", "OK");
                            RevertDict(oldDict);
                        }
                    }
                    else
                    {
                        RevertDict(oldDict);
                    }
                }
                else
                {
                    FileCEDict fC = new FileCEDict();
                    await fC.CreateSQLiteDBCCCE();
                }
            }
            else
            {
                ParentPage.BusyIndicator.Show("Switching dictionary...");
                await Task.Run(() => { Globals.MiniDict = new MiniDictionary(); return Globals.MiniDict; });
                ParentPage.BusyIndicator.Hide();
            }
        }

        /// <summary>
        /// The handler is detached while the index is reset, so the rollback does not re-enter
        /// PDict_SelectedIndexChanged and ask again.
        /// </summary>
        private void RevertDict(Dicts oldDict)
        {
            Settings.CurrDict = oldDict;
            pDict.SelectedIndexChanged -= PDict_SelectedIndexChanged;
            pDict.SelectedIndex = (int)oldDict;
            pDict.SelectedIndexChanged += PDict_SelectedIndexChanged;
        }

        private void PShowTransDetails_SelectedIndexChanged(object sender, EventArgs e)
        {
            Settings.TransDetail = (TransDetails)pShowTransDetails.SelectedIndex;
        }

        private void PShowTrans_SelectedIndexChanged(object sender, EventArgs e)
        {
            Settings.TransType = (TransTypes)pShowTransType.SelectedIndex;
            ResetTransDetailsVisibility();
        }

        private void ResetTransTypeVisibility()
        {
            bool show = Settings.SystemLanguage != "en";
            gInfo.IsVisible = show;
            pShowTransType.IsVisible = show;
        }

        private void ResetTransDetailsVisibility()
        {
            // "de" and "fr" show the dictionary row and hide the details row; any other language
            // shows details only if translations are on and MiniDict.TransURLs has its code, e.g.
            // a language with TransType NoTrans stays hidden.
            if (Settings.SystemLanguage == "de" || Settings.SystemLanguage == "fr")
            {
                gDict.IsVisible = true;
                gShowTransDetails.IsVisible = false;
            }
            else
            {
                gDict.IsVisible = false;
                gShowTransDetails.IsVisible = Settings.TransType != TransTypes.NoTrans &&
            Globals.MiniDict.TransURLs.ContainsKey(Settings.SystemLanguage);

            }
        }

        private void PSysLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string langStr = pSysLang.SelectedItem.ToString();
                // Strips the " (NativeName)" suffix added in the constructor; "German (Deutsch)"
                // becomes "German", and the -1 drops the space before the bracket.
                if (langStr.Contains("("))
                    langStr = langStr.Substring(0, langStr.IndexOf("(") - 1);
                // The code is saved before the visibility helpers, Trans.Init and the MiniDict
                // reloads run, since those read Settings.SystemLanguage.
                Settings.SystemLanguage = GTLanguagesByName[langStr];
                ResetTransTypeVisibility();
                ResetTransDetailsVisibility();
                Trans.Init();
                Globals.MiniDict.ReadTransDict();
                Globals.MiniDict.DownloadDictAsyncIfNecessary();
            }
            catch (Exception ex)
            {
                // Any failure in the lookup or the reloads is logged and reported with a toast.
                Logger.LogException(ex, Logger.LogType.Error); PELMETRAToast.Show("An error occurred", false);
            }
        }
    }
}
