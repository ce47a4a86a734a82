/*
 * Holds one learned word as an SQLite row keyed by Key, with the time it was learned and the
 * sentence it came from; KeyTS picks the key to show from Settings.Traditional.
 */
using System;
using SQLite;

namespace TorlaDex.Model
{
    public class AWord
    {
        #region Constructors
        public AWord()
        {
        }

        /// <summary>
        /// Removes line breaks from the key and sentence, strips leading Constants.TRIM_CHARS from
        /// a non-null sentence, and stamps LearnedAt with the local time.
        /// </summary>
        public AWord(string key, string sentence)
        {
            Key = key.RemoveNewLine();
            LearnedAt = System.DateTime.Now;
            if (sentence != null)
                sentence = sentence.TrimStart(Constants.TRIM_CHARS.ToCharArray());
            Sentence = sentence.RemoveNewLine();
        }

        public AWord(string keyTrad, string keySimpl, string sentence) : this(keyTrad, sentence)
        {
            KeySimpl = keySimpl;
            // A one-character word stores the same character in both keys, picked by
            // Settings.Traditional; longer words keep the traditional key in Key and the
            // simplified one in KeySimpl.
            if (keyTrad.Length == 1)
            {
                if (Settings.Traditional)
                    Key = KeySimpl = keyTrad;
                else
                    Key = KeySimpl = keySimpl;
            }
        }
        #endregion

        private string _keySimpl;

        [SQLite.PrimaryKey]
        public string Key
        {
            get;
            set;
        }

        public string KeySimpl
        {
            get
            {
                // Falls back to Key when the word has one character or no simplified form was set.
                if (Key.Length == 1 || _keySimpl == null)
                    return Key;
                return _keySimpl;
            }
            set
            {
                _keySimpl = value;
            }
        }

        [SQLite.Indexed]
        public DateTime LearnedAt
        {
            get;
            set;
        }

        public string LearnedAtDate
        {
            get
            {
                return LearnedAt.ToShortDateString();
            }
        }

        public string Sentence
        {
            get;
            set;
        }

        public string SentenceHanzi
        {
            get
            {
                // Returns the part before the first '|', or the whole sentence when it has no '|'.
                if (Sentence != null)
                    return Sentence.Split('|')[0];
                return null;
            }
        }

        protected DSDatabase DB
        {
            get
            {
                return DSDatabase.Database;
            }
        }

        public string KeyTS
        {
            get
            {
                if (!Settings.Traditional)
                    return KeySimpl;
                return Key;
            }
        }


    }
}
