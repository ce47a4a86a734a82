/*
 * Parses one '§'-separated tutorial line into an entry: a tutorial tag, two image names, a
 * vertical placement, top and bottom offsets and the text. All values are set once in the
 * constructor and exposed read-only.
 */
using System;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages.Tutorial
{
    public class TutEntry
    {
        public string MainImgName { get; }
        public string OverlayImgName { get; }
        public Tutorials tutType { get; }
        public string Text { get; }
        public int TopOffset { get; }
        public int BottomOffset { get; }
        public LayoutOptions VerticalAlignment { get; }

        public TutEntry(string line)
        {
            // A line with fewer than seven fields throws on indexing, and non-numeric offsets make
            // int.Parse throw; an unknown tag leaves tutType at its default enum value.
            var splitted = line.Split('§');
            if(splitted[0] == "intro")
            {
                tutType = Tutorials.Intro;
            }
            else if (splitted[0] == "text")
            {
                tutType = Tutorials.Text;
            }
            else if (splitted[0] == "fcs")
            {
                tutType = Tutorials.Flashcards;
            }
            else if (splitted[0] == "exc")
            {
                tutType = Tutorials.Exercises;
            }
            else if (splitted[0] == "export")
            {
                tutType = Tutorials.Export;
            }

            MainImgName = splitted[1];
            OverlayImgName = splitted[2];
            // "t" places at the top, "b" at the bottom and any other value in the center.
            if(splitted[3] == "t")
            {
                VerticalAlignment = LayoutOptions.Start;
            }
            else if (splitted[3] == "b")
            {
                VerticalAlignment = LayoutOptions.End;
            }
            else
            {
                VerticalAlignment = LayoutOptions.Center;
            }
            TopOffset = int.Parse(splitted[4]);
            BottomOffset = int.Parse(splitted[5]);
            // A literal backslash-n in the line becomes a real newline, so one data line can hold
            // multi-line text.
            Text = splitted[6].Replace("\\n", "\n");
        }
    }
}
