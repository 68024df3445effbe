// `using UICommon;` (GameSummaryController, FocusGroupLevelController) needs the namespace; none of its types is used.
namespace UICommon
{
    internal static class NamespaceHolder
    {
    }
}
