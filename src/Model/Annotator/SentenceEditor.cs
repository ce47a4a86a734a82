using TorlaDex.UI.VocabListAndHelpers;
using TorlaDex.UI.Custom_cells;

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
