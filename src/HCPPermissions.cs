/*
 * Defines the HCP permissions as static Permission objects, each null until InitializePermissions
 * assigns it. HCPRoles reads these fields when it builds its roles, so this initializer must run
 * before HCPRoles.InitializeRoles, or the roles receive null entries.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    internal static class HCPPermissions
    {
        internal static Permission PermissionNone;
        internal static Permission PermissionBrowse;
        internal static Permission PermissionRead;
        internal static Permission PermissionWrite;
        internal static Permission PermissionDelete;
        internal static Permission PermissionPurge;
        internal static Permission PermissionPrivileged;
        internal static Permission PermissionSearch;
        internal static Permission PermissionReadACL;
        internal static Permission PermissionChangeACL;
        internal static Permission PermissionChangeOwnership;

        internal static Permission[] Permissions;

        internal static void InitializePermissions()
        {
            // None is 0 and every later value is a distinct power of two from 1 to 512, so each
            // permission owns one bit and any subset has a unique sum: for example, Read 2 plus
            // Write 16 gives 18.
            PermissionNone = new Permission("none", "None", "No permissions", 0);
            PermissionBrowse = new Permission("browse", "Browse", "Browse", 1);
            PermissionRead = new Permission("read", "Read", "Read", 2);
            PermissionSearch = new Permission("search", "Search", "Search", 4);
            PermissionReadACL = new Permission("readACL", "Read ACL", "Read ACL", 8);
            PermissionWrite = new Permission("write", "Write", "Write", 16);
            PermissionChangeACL = new Permission("changeACL", "Change ACL", "Change ACL", 32);
            PermissionDelete = new Permission("delete", "Delete", "Delete", 64);
            PermissionPurge = new Permission("purge", "Purge", "Purge", 128);
            PermissionPrivileged = new Permission("privileged", "Privileged", "Privileged", 256);
            PermissionChangeOwnership = new Permission("changeOwnership", "Change Ownership", "Change Ownership", 512);

            // Entries are listed in this order, not by ascending value. Each call builds a new
            // array, so references taken earlier keep pointing to the old objects.
            Permissions =
                new Permission[] {
                    PermissionNone
                    , PermissionBrowse
                    , PermissionRead
                    , PermissionPurge
                    , PermissionWrite
                    , PermissionDelete
                    , PermissionReadACL
                    , PermissionChangeACL
                    , PermissionChangeOwnership
                };
        }
    }
}
