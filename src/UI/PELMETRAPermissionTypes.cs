/*
 * Storage permission kinds: reading or writing external storage.
 */
using TorlaDex.UI;


namespace TorlaDex.UI {
    public enum PELMETRAPermissionTypes {
        ReadExternalStorage,
        WriteExternalStorage
    }
}
