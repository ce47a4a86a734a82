/*
 * Export targets (CSV, text, clipboard), and whether an import adds, replaces or does nothing.
 */

using TorlaDex.UI;

namespace TorlaDex.Model {
    public enum ExportTypes {
        Csv,
        Txt,
        Clipboard
    }

    public enum ImportType {
        Add,
        Replace,
        None
    }
}
