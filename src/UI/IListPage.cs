/*
 * Contract for a page that takes nominatives and asynchronously returns a list of strings.
 */
namespace TorlaDex.UI
{
    public interface IListPage
    {
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> AskShouldEdit(System.Collections.Generic.List<string> nominatives);
    }
}
