/*
 * Builds the translation strip shown under one sentence of a text page: a toggle or pin icon in
 * the left column, the translation text with a small Google icon in the middle column, and a star
 * button on the right. Init lays the strip out, and ShowHideTrans chooses between the real
 * translation and a grey prompt, based on licensing and the show-translation settings. Tapping the
 * strip calls ShowTrans, which reveals the translation or opens the premium page. GetTranslation
 * and SetTranslationLblText are static so other views can fill a label; missing translations are
 * fetched through LoadAndShowGoogleTrans. The static ForceShowTranslation flag links a redraw
 * triggered by ReloadIOS to the next Init.
 */
using FFImageLoading.Forms;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.TextPageAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Ioc;

namespace TorlaDex.UI.TextPageAndHelpers
{
    public class TranslationView : PELMETRAGrid
    {
        /// <summary>
        /// Index into the Annotation sentence arrays; set by Init and reused by ReInit and every
        /// handler.
        /// </summary>
        private int SentenceIdx { get; set; }
        PELMETRALabel lblTrans;
        /// <summary>
        /// True while the label holds the actual translation rather than the tap prompt; ShowTrans
        /// reads it to decide whether the pin icon must be set.
        /// </summary>
        private bool ShowingTrans { get; set; }
        PageView ParentView;

        private TextPage ParentPage { get; }
        /// <summary>
        /// Static so it outlives the instance being redrawn: ReloadIOS sets it, and the next Init
        /// consumes it and resets it to false.
        /// </summary>
        private static bool ForceShowTranslation = false;
        /// <summary>
        /// Left-column icon. Its source switches between basket, translate and pin images.
        /// AddPinAndTranslationSettingsButtons replaces it with a new instance, which drops any tap
        /// recognizer added earlier.
        /// </summary>
        private CachedImage imgShowTrans = new CachedImage();
        CachedImage imgGT = new CachedImage() { Source = Settings.DarkMode ? "gtwhite.png" : "gtgrey.png", HeightRequest = 16 }; 
        Grid gTrans;
        Grid slButtons = new Grid();
        /// <summary>
        /// Kept as a field across calls, so its tap recognizer is attached only once; see the check
        /// in AddPinAndTranslationSettingsButtons.
        /// </summary>
        CachedImage imgTransSettings = new CachedImage() { Source = Settings.DarkMode ? "translatewhite.png" : "translateblack.png", WidthRequest = 32, HeightRequest = 32 };

        public TranslationView(TextPage parent, PageView parentView)
        {
            this.ParentPage = parent;
            this.ParentView = parentView;
        }

        /// <summary>
        /// Rebuilds the strip for the same sentence. Because isReInit is false, the first display
        /// is still chosen from the pin setting, not from Settings.ShowTranslation.
        /// </summary>
        public async Task ReInit()
        {
            await Init(SentenceIdx, false);
        }

        public static bool HasTranslation(int sentenceIdx)
        {
            // Reports whether the loaded text has its own translation for the sentence; it is
            // false whenever there is no DsText.
            return Annotation.DsText != null && Annotation.DsText.HasTranslation[sentenceIdx];
        }

        /// <summary>
        /// Clears and rebuilds every child, so it can run again on the same instance. Columns:
        /// fixed 40 for the icon, star for the text, auto for the star button.
        /// </summary>
        public async Task Init(int sentenceIdx, bool isReInit = false)
        {
            this.SentenceIdx = sentenceIdx;

            MinimumHeightRequest = 70;
            Children.Clear();
            ColumnDefinitions.Clear();

            ColumnDefinitions.Add(new ColumnDefinition() { Width = 40 });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            lblTrans = new PELMETRALabel()
            {
                CentralHorizontalAlignment = true,
                VerticalOptions = LayoutOptions.Center
            };

            // Chained assignment zeroes the margin of the Google icon, the label and the grid
            // itself, plus the grid's padding.
            imgGT.Margin = lblTrans.Margin = Margin = Padding = new Thickness(0);

            if (Settings.ShowNonEngTrans)
            {
                string info = "Google translations may contain errors. Translations to languages other than English are often of lower quality than translations to English.";
                // DisplayAlert returns false when the second button is pressed; that switches
                // translations to English only and resets both parent lists.
                imgGT.SetTapRecognizer(async () => { if(!await ParentPage.DisplayAlert("Info", info, "OK", "Hide Translations to " + Settings.SystemLanguageEnName)) {
                        Settings.TransType = TransTypes.English;
                        await this.ParentView.ResetTranslationView();
                        await this.ParentView.ResetVocabList(false);
                    }
                });
            }

            // Two rows: the translation text fills the first, and the Google icon sits below it at
            // its own height.
            gTrans = GetRowsGrid(GridLength.Star, GridLength.Auto);
            gTrans.Padding = gTrans.Margin = (Thickness)0;
            gTrans.RowSpacing = 0;

            lblTrans.VerticalTextAlignment = TextAlignment.Center;
            lblTrans.VerticalOptions = LayoutOptions.Center;

            gTrans.AddChildInRow(lblTrans, 0);
            gTrans.AddChildInRow(imgGT, 1);

            this.AddChildInCol(gTrans, 1);
            this.AddChildInCol(await GetSentStarrer(), 2);

            imgShowTrans.VerticalOptions = LayoutOptions.Center;
            this.AddChildInCol(imgShowTrans, 0);

            // On a first build the pin setting or the force flag decides visibility; on a re-init
            // the stored Settings.ShowTranslation decides instead.
            ShowHideTrans(!isReInit);

            this.SetTapRecognizer(async () =>
            {
                await ShowTrans();
            });

            // The left icon follows three cases. It is a basket when the sentence is locked. It is
            // a translate icon when the translation is not pinned and not forced; tapping it picks
            // the language. Otherwise it is the pin icon.
            if (!CanSeeTrans(sentenceIdx))
            {
                imgShowTrans.Source = BasketImg;
            }
            else if (Settings.ShowTransType != Settings.ShowTransTypes.Always && !ForceShowTranslation)
            {
                imgShowTrans.Source = TranslateImg;
                imgShowTrans.SetTapRecognizer(async () =>
                {
                    await SetTranslationType();
                });
            }
            else
            {
                SetPinnedImage();
            }
            // Cleared only after ShowHideTrans and the branch above have read it, so a forced
            // display applies to exactly one Init.
            ForceShowTranslation = false;
        }

        /// <summary>
        /// Handler for a tap anywhere on the strip. Setting Settings.ShowTranslation before calling
        /// ShowHideTrans(false) makes that call take the showing branch.
        /// </summary>
        private async Task ShowTrans()
        {
            if (CanSeeTrans(SentenceIdx))
            {
                if (!ShowingTrans)
                {
                    SetPinnedImage();
                }
                Settings.ShowTranslation = true;
                imgShowTrans.IsVisible = true;
                ShowHideTrans(false);
                // Removes the strip-wide tap recognizer once the translation is shown, so later
                // taps only reach the icons.
                GestureRecognizers.Clear();
                await ReloadIOS();
            }
            else
            {
                await ParentPage.NavigateToPremiumPage();
            }
        }

        /// <summary>
        /// Returns false only when the sentence is locked; Init and ShowTrans ignore the result.
        /// </summary>
        private bool ShowHideTrans(bool initial)
        {
            bool isInFreeDaily = true;
            bool showTrans = Settings.ShowTranslation;
            if (initial)
            {
                // A first display shows the translation only if it is pinned (Always) or forced by
                // an iOS reload.
                showTrans =
                   Settings.ShowTransType == Settings.ShowTransTypes.Always ||
                   ForceShowTranslation;
            }
            if (showTrans && CanSeeTrans(SentenceIdx))
            {
                ShowTranslation();
                lblTrans.TextColor = Settings.TextColor;
                lblTrans.IsVisible = true;
                ShowingTrans = true;
                AddPinAndTranslationSettingsButtons();

            }
            else
            {
                imgShowTrans.Source = TranslateImg;
                lblTrans.TextColor =  Color.Gray;

                string txt = "";

                // Adds "Google " to the prompt when the text has no translation of its own for
                // this sentence.
                string engInIcon = HasTranslation(SentenceIdx) ? "" : "Google ";

                string alsoNotes = "";

                if (!string.IsNullOrEmpty(Annotation.SentenceNotes?[SentenceIdx]))
                {
                    alsoNotes = " and explanation";
                }

                // While the free period lasts, the prompt also carries the premium-free message,
                // whatever the other checks say.
                if (DateTime.Now.Date <= Licensing.FreeUntilDate)
                {
                    txt = "Tap to show " + engInIcon + "translation" + alsoNotes + "\r\n" + Licensing.PremiumFreeUntilMsg;
                }
                else if (CanSeeTrans(SentenceIdx))
                {
                    txt= "Tap to show " + engInIcon + "translation" + alsoNotes;

                    if (!Licensing.UseNewFreeVersionLimitations)
                    {
                        // Example: with FreeDialyTranslation at 10 and TodaysTranslationCount at
                        // 7, left is 3 and the prompt says the next 3 sentences are free. At 0 it
                        // warns that this is the last one. Below 0 it adds nothing.
                        int left = (Licensing.FreeDialyTranslation - Licensing.TodaysTranslationCount);
                        if (!Licensing.HasTranslationsModule)
                        {
                            if (left > 0)
                            {
                                txt += $"\r\nFree translations for the next {left} sentences available";
                            }
                            else if (left == 0)
                            {
                                txt += $"\r\nLast sentence with a free translation for today";
                            }
                        }
                    }
                }
                else
                {
                    if (Licensing.UseNewFreeVersionLimitations)
                    {
                        txt = $"Premium content - tap to upgrade to premium and read all {Annotation.Sentences.Length} sentences in this text";
                    }
                    else
                    {
                        txt = "Free users get translations for the first 10 sentences they read each day - upgrade to premium for unlimited translations.";
                    }
                    isInFreeDaily = false;
                    // A locked sentence gets the basket icon in place of the translate icon set
                    // above.
                    imgShowTrans.Source = BasketImg;
                }

                lblTrans.SetFormattedText(txt);
                imgGT.IsVisible = false;

                ShowingTrans = false;
            }

            return isInFreeDaily;
        }

        /// <summary>
        /// Toggles between Always and Never. The pin icon, and for non-English users the button
        /// layout, are then rebuilt to match.
        /// </summary>
        private void OnPinnedChanged()
        {
            if (Settings.ShowTransType != Settings.ShowTransTypes.Always)
            {
                Settings.ShowTransType = Settings.ShowTransTypes.Always;
                PELMETRATutorialToast.Show("Translation pinned", "Translation pinned. You'll always instantly see the sentence translation.", false);
            }
            else
            {
                Settings.ShowTransType = Settings.ShowTransTypes.Never;
                PELMETRATutorialToast.Show("Translation unpinned", "Translation unpinned. Translation will be hidden at first and opened by tapping.", false);
            }
            this.SetPinnedImage();
            AddPinAndTranslationSettingsButtons();
        }

        /// <summary>
        /// Has an effect only when the system language is not English. It then swaps the single
        /// left icon for a small grid holding the pin icon and the language-settings icon.
        /// </summary>
        private void AddPinAndTranslationSettingsButtons()
        {
            if (Settings.SystemLanguage != "en")
            {
                if (Children.Contains(imgShowTrans))
                {
                    Children.Remove(imgShowTrans);
                }
                if (Children.Contains(slButtons))
                {
                    Children.Remove(slButtons);
                }
                // A new CachedImage is created, so the pin icon does not carry over tap
                // recognizers or sizes from the translate or basket state.
                imgShowTrans = null;
                imgShowTrans = new CachedImage();
                ColumnDefinitions[0].Width = 50;
                // When pinned, the two icons sit side by side in columns 16 and 32 wide; otherwise
                // they are stacked in rows 16 and 32 high.
                if (Settings.ShowTransType == Settings.ShowTransTypes.Always)
                {
                    slButtons = GetColumnsGrid(new GridLength(16), new GridLength(32));
                    slButtons.ColumnSpacing = 0;
                }
                else
                {
                    slButtons = GetRowsGrid(new GridLength(16), new GridLength(32));
                    slButtons.RowSpacing = 0;
                }
                slButtons.VerticalOptions = LayoutOptions.Center;
                SetPinnedImage();

                // imgTransSettings survives rebuilds, so this check stops a second tap handler
                // from being added on each call.
                if (imgTransSettings.GestureRecognizers.Count == 0)
                {
                    imgTransSettings.SetTapRecognizer(async () =>
                    {
                        if (Settings.SystemLanguage != "en")
                        {
                            await SetTranslationType();
                        }
                        // Android refreshes the label and buttons in place. On other platforms
                        // ReloadIOS redraws only on iOS.
                        if (Globals.OnAndriod)
                        {
                            ShowTranslation();
                            AddPinAndTranslationSettingsButtons();
                        }
                        else
                        {
                            await ReloadIOS();
                        }
                    });
                }

                slButtons.AddChild(imgShowTrans, 0);
                slButtons.AddChild(imgTransSettings, 1);

                this.AddChildInCol(slButtons, 0);
            }
        }

        /// <summary>
        /// English users have no language choice, so the tap just shows the translation. Otherwise
        /// the chosen option sets Settings.TransType, the vocabulary list is reset, and then the
        /// translation is shown.
        /// </summary>
        private async Task SetTranslationType()
        {

            if (Settings.SystemLanguage == "en")
            {
                await ShowTrans();
                return;
            }

            string[] options = new string[] { "English", $"{Settings.SystemLanguageName} (Google Translate)", "Both" };
            var opt = await ParentPage.DisplayActionSheet("Show translations in...\n", "Cancel", null, options);
            if (opt != "Cancel")
            {
                // Matches on the option text, so these checks must use the same array that was
                // passed to the action sheet.
                if (opt == options[0])
                {
                    Settings.TransType = TransTypes.English;
                }
                else if (opt == options[1])
                {
                    Settings.TransType = TransTypes.SysLang;
                }
                else if (opt == options[2])
                {
                    Settings.TransType = TransTypes.Both;
                }

                await ParentView.ResetVocabList(false);
                await ShowTrans();
            }


        }

        private string BasketImg
        {
            get
            {
                return Settings.DarkMode ? "basketwhite.png" : "basket.png";
            }
        }

        private string TranslateImg
        {
            get
            {
                return Settings.DarkMode ?         "translatewhite.png" : "translateblack.png";
            }
        }

        /// <summary>
        /// Builds the file name from parts. Example: unpinned, dark mode, non-English gives
        /// "notpinned_light_slim.png"; pinned, light mode, English gives "pinned.png".
        /// </summary>
        private void SetPinnedImage()
        { 
            string imgNm = "";
            bool hsSlLang = Settings.SystemLanguage != "en";
            if (Settings.ShowTransType == Settings.ShowTransTypes.Always)
            {
                // In effect, for English the pinned icon becomes 16 wide by 32 tall and the
                // unpinned one 32 square. For other languages the size is left as it is.
                if (!hsSlLang)
                {
                    imgShowTrans.HeightRequest = hsSlLang ? 48 : 32;
                    imgShowTrans.WidthRequest = hsSlLang ? 24 : 16;
                }
            }
            else
            {
                imgNm += "not";
                if (!hsSlLang)
                {
                    imgShowTrans.WidthRequest = hsSlLang ? 48 : 32;
                    imgShowTrans.HeightRequest = hsSlLang ? 48 : 32;
                }
            }

            imgNm += "pinned";
            imgNm += Settings.DarkMode ? "_light" : "";
            imgNm += Settings.SystemLanguage == "en" ? "" : "_slim";
            imgNm += ".png";
            imgShowTrans.Source = imgNm;

            // Tapping the icon in its pin state toggles pinning.
            imgShowTrans.SetTapRecognizer(OnPinnedChanged);
        }

        private async Task<PELMETRAStarIcon> GetSentStarrer()
        {
            // The callback ignores the key and sentence it receives and rebuilds both from
            // Annotation for the current SentenceIdx.
            Func<bool, string, string, string, Task> onTapped = async (bool starred, string key, string keySimpl, string sent) =>
            {
                key = Annotation.Sentences[SentenceIdx].ReplaceAll("\r\n", "");

                // With a DsText line, the key is that line's simplified form. Otherwise a
                // DSTextLine is built from the sentence, its tone-marked pinyin and the simplified
                // or traditional counterpart, then turned back into a full line.
                if (Annotation.DsText != null)
                {
                    sent = Annotation.GetSentenceFullLine(SentenceIdx);
                    var dsl = new DSTextLine(sent);
                    key = dsl.Simpl;
                }
                else
                {
                    var dsl = new DSTextLine()
                    {
                        Pinyin = Annotation.GetToneMarkedPinyin(SentenceIdx)
                    };
                    if (Settings.Simplified)
                    {
                        dsl.Simpl = key;
                        if (Annotation.SentencesOrig != null && 
                            Annotation.SentencesOrig.Length > SentenceIdx)
                        {
                            dsl.Trad = Annotation.SentencesOrig[SentenceIdx].RemoveNewLine();
                        }
                    }
                    else
                    {
                        dsl.Trad = key;
                        // In traditional mode the sentence text is traditional, so the simplified
                        // form comes from conversion rather than from SentencesOrig.
                        dsl.Simpl = TradSimplConversion.ToSimpl(key);
                    }
                    sent = dsl.CreateFullLine();
                }
                
                sent = sent.Replace("\r", "").Replace("\n", "");
                // ListToggle adds or removes the starred sentence; the toast appears only when it
                // was added.
                bool wasAdded = await (new StarredSent(key, sent)).ListToggle();
                   
                if (wasAdded)
                {
                    PELMETRATutorialToast.Show("SentenceStarred", "This sentence is now starred - you can view a list of all your starred sentences via the main menu");
                }
            };
        
            
            bool isStarred;
            // The initial star state is looked up with the same kind of key the tap handler
            // builds: the simplified line when DsText exists, otherwise the raw sentence.
            if(Annotation.DsText != null)
            {
                isStarred = await StarredSentsList.DefInst.IsInListAsync(Annotation.GetDSTextLine(SentenceIdx).Simpl);
            } else
            {
                isStarred = await StarredSentsList.DefInst.IsInListAsync(Annotation.Sentences[SentenceIdx].Trim('\n'));
            }

            return new PELMETRAStarIcon(isStarred, onTapped)
            {
                Margin = new Thickness(0, 0, 4, 0),
                IsVisible = Licensing.CanReadSentence(Annotation.SavedText, SentenceIdx)
            };

        }

        /// <summary>
        /// On iOS the parent redraws this sentence's vocabulary part. The force flag makes the
        /// rebuilt strip show the translation immediately. On Android nothing happens.
        /// </summary>
        private async Task ReloadIOS()
        {
            if (Globals.OnIOS)
            {
                ForceShowTranslation = true;
                await this.ParentView.DrawVocabPart(SentenceIdx, false);
            }
        }

        /// <summary>
        /// Shows a loading placeholder and hides the Google icon; GetTranslation then overwrites
        /// both, possibly asynchronously.
        /// </summary>
        private void ShowTranslation()
        {
            imgGT.IsVisible = false;
            lblTrans.SetFormattedText("Loading...");
            GetTranslation(Annotation.SavedText.ID, SentenceIdx, lblTrans, imgGT, this);
        }

        private static string[] GetTransArray(string lang)
        {
            if(lang == "en")
            {
                return Annotation.SentenceTranslationsEn;
            }
            else {
                return Annotation.SentenceTranslationsLan2;
            }
        }

        /// <summary>
        /// Under the new limits, readable sentences have visible translations. Under the old model,
        /// the translation module or the free period unlocks everything. Otherwise only sentences
        /// in today's list are unlocked. Tuple compares its items, so a newly built tuple matches
        /// an entry with the same text ID and index.
        /// </summary>
        public static bool CanSeeTrans(int sentIdx)
        {
            if (Licensing.UseNewFreeVersionLimitations)
            {
                return Licensing.CanReadSentence(Annotation.SavedText, sentIdx);
            } 

            bool canSeeTrans = (
                Licensing.HasTranslationsModule ||
                Licensing.IsInFreePeriod
                );

            if (!canSeeTrans)
            {
                canSeeTrans = Licensing.TodaysTranslationList.Contains(new Tuple<Guid, int>(Annotation.SavedText.ID, sentIdx));
            }

            return canSeeTrans;
        }

        public static void GetTranslation(Guid textID, int sentIdx, PELMETRALabel lblTrans, CachedImage imgGt, TranslationView tv = null)
        {
            if (CanSeeTrans(sentIdx))
            {

                // English-only mode, or an English system, uses the English array. Other settings
                // use the second-language array and pass it as the Google text, so an English line
                // is still added in front unless the setting is SysLang.
                if (Settings.TransType == TransTypes.English ||
                    Settings.SystemLanguage == "en")
                {
                    if (HasValidTrans(Annotation.SentenceTranslationsEn, sentIdx))
                    {
                        // Passing null adds no Google span; the label shows the stored English
                        // translation and notes, and the Google icon is hidden.
                        SetTranslationLblText(null, sentIdx, lblTrans, imgGt, false);
                        return;
                    }
                    else
                    {
                        LoadAndShowGoogleTrans(sentIdx, lblTrans, imgGt, tv);
                    }
                }
                else
                {
                    if (HasValidTrans(Annotation.SentenceTranslationsLan2, sentIdx))
                    {
                        SetTranslationLblText(Annotation.SentenceTranslationsLan2[sentIdx], sentIdx, lblTrans, imgGt, true);
                        return;
                    }
                    else
                    {
                        LoadAndShowGoogleTrans(sentIdx, lblTrans, imgGt, tv);
                    }
                }
            }
            else
            {
                lblTrans.SetFormattedText("Free users get translations for the first 10 sentences they read each day - upgrade to premium for unlimited translations.");
                imgGt.IsVisible = false;
            }
        }

        private static void LoadAndShowGoogleTrans(int sentIdx, PELMETRALabel lblTrans, CachedImage imgGt, TranslationView tv)
        {
            // Shows the placeholder through the normal renderer, so any English translation and
            // notes already present stay visible while loading.
            SetTranslationLblText("Loading Google translation...", sentIdx, lblTrans, imgGt, false);

            Globals.StartAsyncOnMainThread(async () =>
            {
                // When ReadGoogleTranslationFile returns false, translations are fetched live;
                // otherwise the second-language entry is displayed directly.
                if (!Annotation.ReadGoogleTranslationFile())
                {
                    string trans = "";
                    if (Settings.ShowNonEngTrans)
                    {
                        trans = await Translation.Translate(Annotation.Sentences[sentIdx], Settings.SystemLanguage);

                        // The note for the current script is translated too and added after a
                        // newline, so the Google text covers both sentence and note.
                        if (Settings.Simplified && Annotation.SentenceNotes?[sentIdx] != null)
                        {
                            trans += "\n" + await Translation.Translate(Annotation.SentenceNotes[sentIdx], Settings.SystemLanguage);
                        }
                        else if (Settings.Traditional && Annotation.SentenceNotesTrad?[sentIdx] != null)
                        {
                            trans += "\n" + await Translation.Translate(
                                Annotation.SentenceNotesTrad[sentIdx],
                                Settings.SystemLanguage);
                        }

                        // Results are cached in the annotation arrays only if the index is in
                        // range, which lets later calls find them through HasValidTrans.
                        if (Annotation.SentenceTranslationsLan2.Length > sentIdx)
                        {
                            Annotation.SentenceTranslationsLan2[sentIdx] = trans;
                        }     
                    }

                    if (Settings.TransType != TransTypes.SysLang)
                    {
                        // A live English translation is fetched and cached only for editable
                        // texts, and only when English is part of the display.
                        if (Annotation.SavedText.CanBeEdited)
                        {

                            var trans2 = await Translation.Translate(Annotation.Sentences[sentIdx], "en");

                            if (Annotation.SentenceTranslationsEn.Length > sentIdx)
                            {
                                Annotation.SentenceTranslationsEn[sentIdx] = trans2;
                            }
                        }
                    }


                    // The label is updated on the main thread after the awaits. If non-English
                    // translations are off, trans stays empty, so only the English part is
                    // rendered.
                    ThreadHelper.DoOnMainThread(async () =>
                    {
                        SetTranslationLblText(trans, sentIdx, lblTrans, imgGt, true);
                        if (tv != null)
                        {
                            await tv?.ReloadIOS();
                        }
                    });
                }
                else
                {
                    SetTranslationLblText(Annotation.SentenceTranslationsLan2[sentIdx], sentIdx, lblTrans, imgGt, true);
                }
            }, 10);
        }

        /// <summary>
        /// Valid means the index is in range, the text is not empty, and it is not the
        /// TRANSLATION_ERROR marker.
        /// </summary>
        private static bool HasValidTrans(string[] sentenceTrans, int sentIdx)
        {
            return sentenceTrans.Length > sentIdx &&
                !string.IsNullOrEmpty(sentenceTrans[sentIdx]) &&
                sentenceTrans[sentIdx] != Translation.TRANSLATION_ERROR;
        }

        /// <summary>
        /// The label is rebuilt in order: English translation, then the italic note for the current
        /// script, then a dashed separator and the italic Google text. The separator appears only
        /// if something came before.
        /// </summary>
        public static void SetTranslationLblText(string googleTrans, int sentIdx, Label lblTrans, CachedImage imgGt, bool isGT)
        {
            // The existing FormattedString is reused and its spans cleared, so repeated calls
            // replace the text rather than appending to it.
            if (lblTrans.FormattedText == null)
            { 
                lblTrans.FormattedText = new FormattedString();
            }
            else
            {
                lblTrans.FormattedText?.Spans.Clear();
            }


            // SysLang mode skips English and notes entirely, leaving only the Google text.
            if (Settings.TransType != TransTypes.SysLang)
            {
                if (Annotation.SentenceTranslationsEn.Length > sentIdx &&
                    !string.IsNullOrEmpty(Annotation.SentenceTranslationsEn[sentIdx]))
                {
                    lblTrans.FormattedText.Spans.Add(new Span()
                    {
                        Text = Annotation.SentenceTranslationsEn[sentIdx]
                    });
                }

                 

                if (Settings.Simplified && Annotation.SentenceNotes?[sentIdx] != null)
                {
                    lblTrans.FormattedText.Spans.Add(new Span()
                    {
                        Text = "\r\n" + Annotation.SentenceNotes[sentIdx],
                        FontAttributes = FontAttributes.Italic
                    });
                } else if(Settings.Traditional && Annotation.SentenceNotesTrad?[sentIdx] != null)
                {
                    lblTrans.FormattedText.Spans.Add(new Span()
                    {
                        Text = "\r\n" + Annotation.SentenceNotesTrad[sentIdx],
                        FontAttributes = FontAttributes.Italic
                    });
                }
            }

            if (!string.IsNullOrEmpty(googleTrans))
            {
                if (lblTrans.FormattedText.Spans.Count > 0)
                {
                    lblTrans.FormattedText.Spans.Add(new Span()
                    {
                        Text = "\r\n-----\r\n"
                    });
                }

                lblTrans.FormattedText.Spans.Add(new Span()
                {
                    Text = googleTrans,
                    FontAttributes = FontAttributes.Italic
                });
            }


            // The Google icon is shown exactly when the caller marks the content as
            // Google-translated.
            imgGt.IsVisible = isGT;
        }
    }
}
