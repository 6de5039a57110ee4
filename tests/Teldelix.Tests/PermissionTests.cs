/*
 * Checks the user's permission queries against the user's bits and BuildConfig.current's masks for
 * each InlineData case. It removes one flag at a time from the build's user and tab masks, where
 * None removes nothing, and compares every enum value. The finally block puts the build's masks
 * back because BuildConfig.current is shared with other tests.
 */
using System;
using Data.Config;
using Data.User;
using Xunit;

namespace Teldelix.Tests
{
    // A user has a permission or tab when both the user's bits and the build's mask have it; write access is the user's alone.
    [Collection(nameof(CurrentUser))]
    public class PermissionTests
    {
        [Theory]
        [InlineData(UserPermission.Admin | UserPermission.TruTow, TabPermission.Fleet | TabPermission.Reports, WritePermission.Aircraft)]
        [InlineData(UserPermission.Hangar4caster | UserPermission.CAD | UserPermission.TowLog, TabPermission.Facilities | TabPermission.Help, WritePermission.Facilities | WritePermission.Obstacles)]
        public void UserBitsAndBuildMasksDecide(UserPermission stufe, TabPermission tabs, WritePermission writes)
        {
            var build = BuildConfig.current;
            var buildUserAccess = build.userAccess;
            var buildTabAccess = build.tabAccess;
            var user = CurrentUser.Create(stufe, tabs, writes);

            try
            {
                // Each pass starts from the saved mask, so only one flag is missing at a time.
                foreach (UserPermission removed in new[] { UserPermission.None, UserPermission.TruTow, UserPermission.Admin })
                {
                    build.userAccess = buildUserAccess & ~removed;
                    foreach (UserPermission permission in Enum.GetValues(typeof(UserPermission)))
                    {
                        // Expected only when both the user's bits and the reduced build mask hold
                        // the permission.
                        bool expected = stufe.HasFlag(permission) && build.userAccess.HasFlag(permission);
                        Assert.Equal(expected, user.HasPermission(permission));
                    }
                }

                foreach (TabPermission removed in new[] { TabPermission.None, TabPermission.Fleet, TabPermission.Help })
                {
                    build.tabAccess = buildTabAccess & ~removed;
                    foreach (TabPermission tab in Enum.GetValues(typeof(TabPermission)))
                    {
                        Assert.Equal(tabs.HasFlag(tab) && build.tabAccess.HasFlag(tab), user.HasTabAccess(tab));
                    }
                }

                // Write access is compared with the user's bits alone; no build mask takes part.
                foreach (WritePermission write in Enum.GetValues(typeof(WritePermission)))
                {
                    Assert.Equal(writes.HasFlag(write), user.HasWriteAccess(write));
                }
            }
            finally
            {
                build.userAccess = buildUserAccess;
                build.tabAccess = buildTabAccess;
            }
        }
    }
}
