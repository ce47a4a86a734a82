using TorlaDex.UI.VocabListAndHelpers;

#if SERVICE
using BugfenderSDK;
#endif

namespace TorlaDex.Model.Annotator
{
    public class SentenceEditor
    {
        #region Rewrite
        public static void Rewrite()
        {
        }
        #endregion
    }
}
