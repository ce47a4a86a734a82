/*
 * Checks whether a storage permission is granted, and asks the user for it.
 */
namespace TorlaDex.UI {
    public interface IE2KPermissions {
        bool CheckPermission(PELMETRAPermissionTypes permission);
        void AskForPermission(PELMETRAPermissionTypes permission);
    }
}
