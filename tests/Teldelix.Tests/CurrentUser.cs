/*
 * Builds test user profiles and swaps them into UserProfile's static m_CurrentUser field by
 * reflection. LogIn returns a Restore whose Dispose puts the previous user back. The collection
 * definition keeps tests that change this global state from running in parallel.
 */
using System;
using System.Reflection;
using Data.User;
using Xunit;

namespace Teldelix.Tests
{
    // Tests that set the logged-in user or the build's settings run alone.
    [CollectionDefinition(nameof(CurrentUser), DisableParallelization = true)]
    public class CurrentUser
    {
        private static readonly FieldInfo m_CurrentUserField = typeof(UserProfile).GetField("m_CurrentUser", BindingFlags.NonPublic | BindingFlags.Static);

        public static UserProfile Create(UserPermission stufe, TabPermission tabAccess = 0, WritePermission writeAccess = 0)
        {
            var user = new UserProfile();
            user.Initialize(1, 1, "token", "Org", (uint)stufe, (uint)tabAccess, (uint)writeAccess);
            return user;
        }

        // Makes `user` the logged-in user until the result is disposed.
        public static IDisposable LogIn(UserProfile user)
        {
            // Captured before the swap, so Dispose writes back the user that was current at this
            // call; nested LogIn scopes unwind correctly only when disposed in reverse order.
            var previous = UserProfile.currentUser;
            m_CurrentUserField.SetValue(null, user);
            return new Restore(() => m_CurrentUserField.SetValue(null, previous));
        }

        public sealed class Restore : IDisposable
        {
            private readonly Action m_Action;
            public Restore(Action action) { m_Action = action; }
            public void Dispose() { m_Action(); }
        }
    }
}
