/*
 * Builds seven HCP roles, each a named bundle of HCPPermissions objects, and lists them in
 * AllRoles from least to most access. InitializeRoles reads the permission fields at call time, so
 * HCPPermissions.InitializePermissions must run first, or every role holds nulls. Every role
 * includes PermissionNone. Each role after NoneRole contains all the permissions of the one before
 * it, plus more.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    internal static class HCPRoles
    {
        internal static Role NoneRole;
        internal static Role ReadRole;
        internal static Role ReadExRole;
        internal static Role WriteRole;
        internal static Role WriteExRole;
        internal static Role DeleteRole;
        internal static Role AdministratorRole;

        internal static Role[] AllRoles;

        internal static void InitializeRoles()
        {
            // Holds only PermissionNone, whose value is 0.
            NoneRole = new Role("none", "None", "None", new Permission[] { 
                HCPPermissions.PermissionNone 
            });

            // Summing the permission values gives 0 + 1 + 2 + 8 = 11 (None, Browse, Read,
            // ReadACL).
            ReadRole = new Role("read", "Read", "Read", new Permission[] {
                HCPPermissions.PermissionNone,
                HCPPermissions.PermissionBrowse,
                HCPPermissions.PermissionRead,
                HCPPermissions.PermissionReadACL
            });

            // Adds Search (4) to Read, for a total of 15.
            ReadExRole = new Role("readex", "Read Extended", "Read Extended", new Permission[] {
                HCPPermissions.PermissionNone,
                HCPPermissions.PermissionBrowse,                
                HCPPermissions.PermissionRead,
                HCPPermissions.PermissionReadACL,
                HCPPermissions.PermissionSearch
            });

            // Adds Write (16) for a total of 31. The order inside the array differs from other
            // roles; only membership grows.
            WriteRole = new Role("write", "Write", "Write", new Permission[] {
                HCPPermissions.PermissionNone,
                HCPPermissions.PermissionSearch,
                HCPPermissions.PermissionBrowse,                
                HCPPermissions.PermissionRead,
                HCPPermissions.PermissionReadACL,
                HCPPermissions.PermissionWrite
            });

            // Adds ChangeACL (32) for a total of 63.
            WriteExRole = new Role("writeex", "Write Extended", "Write Extended", new Permission[] {
                HCPPermissions.PermissionNone,
                HCPPermissions.PermissionBrowse,                
                HCPPermissions.PermissionSearch,
                HCPPermissions.PermissionRead,
                HCPPermissions.PermissionReadACL,
                HCPPermissions.PermissionWrite,
                HCPPermissions.PermissionChangeACL
            });

            // Adds Delete (64) for a total of 127.
            DeleteRole = new Role("delete", "Delete", "Delete", new Permission[] {
                HCPPermissions.PermissionNone,
                HCPPermissions.PermissionSearch,
                HCPPermissions.PermissionBrowse,                
                HCPPermissions.PermissionRead,
                HCPPermissions.PermissionReadACL,
                HCPPermissions.PermissionWrite,
                HCPPermissions.PermissionChangeACL,
                HCPPermissions.PermissionDelete
            });

            // Adds Privileged (256) and ChangeOwnership (512) for a total of 895. This leaves 128
            // (Purge) as the only bit up to 512 not set.
            AdministratorRole = new Role("administrator", "Administrator", "Administrator", new Permission[] {
                HCPPermissions.PermissionNone,
                HCPPermissions.PermissionSearch,
                HCPPermissions.PermissionBrowse,               
                HCPPermissions.PermissionRead,
                HCPPermissions.PermissionReadACL,
                HCPPermissions.PermissionWrite,
                HCPPermissions.PermissionChangeACL,
                HCPPermissions.PermissionDelete,
                HCPPermissions.PermissionPrivileged,
                HCPPermissions.PermissionChangeOwnership
            });

            AllRoles = new Role[]{
                NoneRole,
                ReadRole,
                ReadExRole,
                WriteRole,
                WriteExRole,
                DeleteRole,                
                AdministratorRole                
            };
        }
    }
}
