/*
 * Lays the annotated text out into pages by simulating line layout: GetNextPage moves a (word,
 * sentence) cursor from just after a previous page's end, from a given sentence, or from 0/0. It
 * adds word widths into lines until the page height is used up and records every placed word per
 * line. GetNextWord and GetPreviousWord move that cursor across sentence boundaries. The resulting
 * From and To indices are inclusive and are read by GetAnnWords and GetText. Sentence mode stops a
 * page at the end of its starting sentence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorlaDex.UI.TextPageAndHelpers
{
	using Model;

	/// <summary>
	/// Holds FromTo Positions of a TextPage
	/// </summary>
	[Serializable]
	public class PageFromTo
	{
		/// <summary>
		/// zero based
		/// </summary>
		public int FromWordIndex { get; set; }

		/// <summary>
		/// zero based
		/// </summary>
		public int ToWordIndex { get; set; }

		public int FromSentenceIndex { get; set; }

		/// <summary>
		/// The two-argument constructor sets both To indices to -1 until a page end is computed.
		/// </summary>
		public int ToSentenceIndex { get; set; }

		/// <summary>
		/// One list per laid-out line, each tuple being (sentence index, word index); AddWord keeps
		/// it parallel to SentenceIndexes and WordIndexes.
		/// </summary>
		public List<List<Tuple<int, int>>> Lines { get; set; }

		public int GetSentenceIndexAbs(int wordLine, int idxInLine)
		{
			return this.SentenceIndexes[wordLine][idxInLine];
		}

		public List<List<Int32>> SentenceIndexes { get; set; }
		public List<List<Int32>> WordIndexes { get; set; }

		public bool IsFullyInitialised { get; set; }

		/// <summary>
		/// Leaves Lines and both index lists null.
		/// </summary>
		public PageFromTo()
		{

		}

		public PageFromTo(int fromWordIndex, int fromSentenceIndex, int toWordIndex, int toSentenceIndex)
		{
			this.FromWordIndex = fromWordIndex;
			this.FromSentenceIndex = fromSentenceIndex;
			this.ToWordIndex = toWordIndex;
			this.ToSentenceIndex = toSentenceIndex;
			Lines = new List<List<Tuple<int, int>>>();

			this.SentenceIndexes = new List<List<int>>();
			this.WordIndexes = new List<List<int>>();
		}

		public PageFromTo(int fromWordIndex, int fromSentenceIndex)
			: this(fromWordIndex, fromSentenceIndex, -1, -1)
		{
		}

		/// <summary>
		/// Returns false without moving at the last word of the last sentence; from the last word
		/// of sentence 3 it moves to word 0 of sentence 4.
		/// </summary>
		public bool GetNextWord(ref int wordIdx, ref int sentenceIdx)
		{
			if (wordIdx == Annotation.GetAnnSentence(sentenceIdx).Count - 1)
			{
				if (sentenceIdx == Annotation.AnnSentences.Length - 1)
				{
					return false;
				}
				else
				{
					wordIdx = 0;
					sentenceIdx++;
				}
			}
			else
			{
				wordIdx++;
			}
			return true;
		}

		/// <summary>
		/// Steps back one word, wrapping to the last word of the previous sentence; the cursor must
		/// not be at the first word of sentence 0.
		/// </summary>
		public void GetPreviousWord(ref int wordIdx, ref int sentenceIdx)
		{
			wordIdx--;
			if (wordIdx < 0)
			{
				sentenceIdx--;
				wordIdx = Annotation.GetAnnSentence(sentenceIdx).Count - 1;
			}
		}


		public static PageFromTo GetSentencePage(int sentIdx)
		{
			return GetNextPage(PageModes.Sentence, null, sentIdx);
		}

		/// <summary>
		/// returns Page starting at lastPage, if last page is null, at position 0/0
		/// </summary>
		public static PageFromTo GetNextPage(PageModes mode, PageFromTo lastPage = null, int sentenceIdx = -1)
		{
			var guid = PerformanceTools.LogStart(nameof(GetNextPage));

			int currSentenceIdx = 0;
			int currWordIdx = 0;
			if (lastPage != null)
			{
				currSentenceIdx = lastPage.ToSentenceIndex;
				currWordIdx = lastPage.ToWordIndex;		// the word after the last word of the old page, as expected
				if (!lastPage.GetNextWord(ref currWordIdx, ref currSentenceIdx)) // we are already at end of text
				{
					return null;
				}
			}
			else if (sentenceIdx >= 0)
			{
				currSentenceIdx = sentenceIdx;
				currWordIdx = 0;
			}
			
			// Remembers the starting sentence so Sentence mode can detect when the cursor leaves
			// it.
			int initWordIdx = currWordIdx;
			int initSentenceIdx = currSentenceIdx;

			// The To indices of 0/0 are placeholders that are overwritten after the loop.
			PageFromTo ret = new PageFromTo(currWordIdx, currSentenceIdx, 0, 0);

			// collect data (init)
			double currX = Settings.XOffset;
			double currY = Globals.InPortraitMode ? Settings.YOffsetPortraitMode : 0;
			double pageHeight = Settings.PageHeight;
			if (Settings.IsLargeScreenTmp && Globals.InPortraitMode)
			{
				pageHeight *= 0.7;
				currY += Settings.LineHeight;
			}
			// In portrait mode without the large-screen case, currY equals YOffsetPortraitMode and
			// nothing is subtracted; on a large portrait screen, 1000 becomes 700 minus one
			// LineHeight.
			pageHeight -= currY - Settings.YOffsetPortraitMode;
			int currLine = 0;			
			bool isFirstInLine = true;
			bool goToNextLine = false;
			double pageTextPartWidth = Settings.GetPageTextPartWidth(mode, Globals.Orientation);

			try
			{
				// add words to page (next-loop)
				do
				{
					var curAnnWord = Annotation.GetAnnSentence(currSentenceIdx)[currWordIdx];
					double wordLabelWidth = curAnnWord.GetWordLabelWidth();

					// adapt line end
					double curHanziWidth = AdaptLineFinalWordWidth(curAnnWord.Key, wordLabelWidth);

					double nextHanziWidth = 0;
					// The next word's width is counted only when it is a non-whitespace token, so
					// a word that would leave that token to start the next line moves down
					// together with it.
					if (Annotation.GetAnnSentence(currSentenceIdx).Count > currWordIdx + 1)
					{
						var nextAnnWord = Annotation.GetAnnSentence(currSentenceIdx)[currWordIdx + 1];
						string tokenChars = AnnotationConstants.TOKEN_CHARS.ReplaceAll("\r\n\t ", "");
						if (!String.IsNullOrEmpty(nextAnnWord.Key.RemoveNewLine()) && tokenChars.Contains(nextAnnWord.Key.RemoveNewLine()))
						{
							nextHanziWidth = AdaptLineFinalWordWidth(nextAnnWord.Key, nextAnnWord.GetWordLabelWidth());
						}
					}

					// Later lines start at x 0, so only the first line uses XOffset.
					Action gotoNextLine = () =>
						{
							currY += Settings.LineHeight;
							currLine++;
							currX = 0;
							isFirstInLine = true;
							goToNextLine = false;
						};
					
					bool addWord = true;
					// A blank-line key moves down once now and once more below, leaving one empty
					// line; linefeed keys are not added to Lines.
					if (curAnnWord.Key == "\n\n")	// empty line
					{
						gotoNextLine();
						goToNextLine = true;
					}
					else if (curAnnWord.Key == "\n")
					{
						goToNextLine = true;
					}
					else
					{
						if (currX + curHanziWidth + nextHanziWidth >= pageTextPartWidth)
						{
							goToNextLine = true;
							// A word that overflows is still placed when it is first in its line;
							// otherwise a word wider than the line would never be placed and the
							// cursor would never advance.
							if (!isFirstInLine)
							{
								addWord = false;
							}
						}
						if (addWord)
						{
							ret.AddWord(currLine, curAnnWord, currSentenceIdx, currWordIdx);
						}
						if (curAnnWord.Key.EndsWith("\n"))	// linefeed action, starts a new line immediately
						{
							goToNextLine = true;
						}
					}
	
					currX += wordLabelWidth;
					isFirstInLine = false;

					if (goToNextLine)
					{
						gotoNextLine();
					}

					if (currY + Settings.LineHeight + (Globals.OnIOS ? 10 : 3) >= pageHeight)
					{
						// The placed word is still under the cursor, so it becomes the inclusive
						// To position.
						if (addWord)
						{	// to get the last word in
							break;
						}
						// A deferred word is still under the cursor, so stepping back makes To the
						// last placed word.
						ret.GetPreviousWord(ref currWordIdx, ref currSentenceIdx);	// this word is already the next, so revert it back
						break;
					}
					if (addWord)
					{
						// At the end of the text the cursor stays on the last word, which was
						// placed.
						if (!ret.GetNextWord(ref currWordIdx, ref currSentenceIdx)) // we are already at end of text
						{
							break;
						}
						if (mode == PageModes.Sentence && currSentenceIdx != initSentenceIdx)
						{
							ret.GetPreviousWord(ref currWordIdx, ref currSentenceIdx);	// moved into the next sentence, so revert it back
							break;
						}
					}
				}
				while (mode != PageModes.Sentence || currSentenceIdx == initSentenceIdx);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "GetNextPage");
			}

			// If an exception was logged, the cursor position at that moment becomes the page end.
			ret.ToSentenceIndex = currSentenceIdx;
			ret.ToWordIndex = currWordIdx;
			ret.IsFullyInitialised = true;

			PerformanceTools.LogEnd(guid);
			return ret;
		}

		/// <summary>
		/// Only the first character is checked: a width of 20 becomes 6.2 for '。' and 14 for '，';
		/// an empty key has width 0.
		/// </summary>
		public static double AdaptLineFinalWordWidth(string key, double width)
		{
			if (key.Length == 0)
			{
				return 0;
			}
			if (key[0] == '。')
			{
				width = width * 0.31;
			}
			else if (key[0] == '，')
			{
				width = width * 0.7;
			}
			return width;
		}

		public MiniDictEntry GetAnnWord(int line, int wordIdx)
		{
			Tuple<int, int> indices = Lines[line][wordIdx];
			return Annotation.GetAnnSentence(indices.Item1)[indices.Item2];
		}

		/// <summary>
		/// Pads all three lists up to the given line, so lines skipped by blank lines get empty
		/// lists and the lists stay parallel.
		/// </summary>
		private void AddWord(int line, MiniDictEntry curAnnWord, int sentIdx, int wordIdx)
		{
			while (Lines.Count <= line)
			{
				Lines.Add(new List<Tuple<int, int>>());
			}
			Lines[line].Add(new Tuple<int, int>(sentIdx, wordIdx));

			while (SentenceIndexes.Count <= line)
			{
				SentenceIndexes.Add(new List<int>());
			}
			SentenceIndexes[line].Add(sentIdx);

			while (WordIndexes.Count <= line)
			{
				WordIndexes.Add(new List<int>());
			}
			WordIndexes[line].Add(wordIdx);
		}

		/// <summary>
		/// Returns all MiniDict Entries in this Text Page
		/// </summary>
		public List<MiniDictEntry> GetAnnWords(bool includeNonHanziEntries = false)
		{
			List<MiniDictEntry> ret = new List<MiniDictEntry>();
			try
			{
				// With From 2/5 and To 3/1, this yields sentence 2 from word 5 to its end, then
				// words 0 and 1 of sentence 3.
				for (int sentIdx = this.FromSentenceIndex; sentIdx <= this.ToSentenceIndex; sentIdx++)
				{
					for (int wordIdx = 0; wordIdx < Annotation.GetAnnSentence(sentIdx).Count; wordIdx++)
					{
						if (sentIdx == this.FromSentenceIndex && wordIdx >= this.FromWordIndex
							|| sentIdx > this.FromSentenceIndex)
						{
							if (sentIdx == this.ToSentenceIndex && wordIdx <= this.ToWordIndex
								|| sentIdx < this.ToSentenceIndex)
							{
								if (Annotation.GetAnnSentence(sentIdx)[wordIdx].IsHanziEntry || includeNonHanziEntries)
								{
									ret.Add(Annotation.GetAnnSentence(sentIdx)[wordIdx]);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "GetAnnWords");
			}
			return ret;
		}

		public string GetText()
		{
			string ret = "";
			// Non-Hanzi entries are included, so punctuation and linefeed keys appear in the text.
			foreach (var curWord in this.GetAnnWords(true))
			{
				ret += curWord.Key;
			}
			return ret;
		}

	}
}
