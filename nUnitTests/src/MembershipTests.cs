/*
 * Drives account operations through the static Membership class and its configured Provider. Each
 * test makes fresh accounts with NewName and Create, then checks listing and paging, email lookup,
 * update, unlock, delete, password reset and change, the online count, and refusal of duplicates.
 * Unique names keep one test's accounts apart from another's and from accounts left in the store
 * by earlier runs.
 */
using System;
using System.Linq;
using System.Web.Security;
using posttracker.Classes;
using NUnit.Framework;

namespace nUnitTests
{
    /// <summary>
    /// Account operations through the membership provider named by the config, as ASP.NET calls it, against the
    /// API stand-in. Each test makes accounts of its own.
    /// </summary>
    public class MembershipTests
    {
        private static string NewName()
        {
            // "N" formats the GUID as 32 hex digits with no hyphens, so keeping 10 gives a
            // 12-character name that is unlikely to match any stored account.
            return "pt" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        private static string Create(string name, string password)
        {
            MembershipCreateStatus status;
            // The email is built from the name so tests can rebuild it for lookups; the arguments
            // after it are no question, no answer, approved, and no provider key.
            Membership.Provider.CreateUser(name, password, name + "@mail.example", null, null, true, null, out status);
            Assert.AreEqual(MembershipCreateStatus.Success, status);
            return name;
        }

        [Test]
        public void TestFindAndListUsers()
        {
            string prefix = NewName();
            // Both names share the prefix and end in "a" and "b", so the pattern below matches
            // exactly these two.
            string first = Create(prefix + "a", "secret1"), second = Create(prefix + "b", "secret1");
            int total;

            // This reads page 0 with a size of 1000, so the total check below holds only while the
            // store has at most 1000 accounts.
            var all = Membership.GetAllUsers(0, 1000, out total).Cast<MembershipUser>().Select(u => u.UserName).ToList();
            Assert.That(all, Does.Contain(first).And.Contain(second));
            Assert.AreEqual(all.Count, total);

            // '%' matches any ending. Page index 1 with size 1 is the second match, which the test
            // expects to be the "b" name, while total still counts both matches.
            var page = Membership.FindUsersByName(prefix + "%", 1, 1, out total).Cast<MembershipUser>().ToList();
            Assert.AreEqual(2, total);
            Assert.AreEqual(new[] { second }, page.Select(u => u.UserName));

            // The upper-case domain checks that the email search ignores case.
            var byEmail = Membership.FindUsersByEmail(first + "@MAIL.example", 0, 10, out total).Cast<MembershipUser>();
            Assert.AreEqual(new[] { first }, byEmail.Select(u => u.UserName));
            Assert.AreEqual(second, Membership.GetUserNameByEmail(second + "@mail.example"));
            // The provider returns posttracker's User, whose Id then serves as the provider key
            // for GetUser; false leaves the last activity date unchanged.
            var user = (User)Membership.GetUser(first);
            Assert.AreEqual(first, user.UserName);
            Assert.AreEqual(first, Membership.Provider.GetUser(user.Id, false).UserName);
        }

        [Test]
        public void TestUpdateUnlockAndDeleteUser()
        {
            string name = Create(NewName(), "secret1");
            var user = (User)Membership.GetUser(name);
            user.Email = "new." + name + "@mail.example";
            Membership.UpdateUser(user);
            Assert.AreEqual(name, Membership.GetUserNameByEmail("new." + name + "@mail.example"));

            // UnlockUser and DeleteUser give true for an existing account and false once it is
            // gone.
            Assert.True(Membership.Provider.UnlockUser(name));
            Assert.True(Membership.DeleteUser(name));
            Assert.IsNull(Membership.GetUser(name));
            Assert.False(Membership.Provider.UnlockUser(name));
            Assert.False(Membership.DeleteUser(name));
            // The user object still carries the deleted account's Id, and the test expects the
            // provider to let the failed call's HttpRequestException through.
            Assert.Throws<System.Net.Http.HttpRequestException>(() => Membership.UpdateUser(user));
        }

        [Test]
        public void TestResetAndChangePassword()
        {
            string name = Create(NewName(), "first1");
            Assert.True(Membership.ValidateUser(name, "first1"));
            Assert.False(Membership.ValidateUser(name, "wrong1"));

            // The provider takes its settings from App.config, as from Web.config: passwords hashed and
            // retrieval off, which a reset doesn't need.
            Assert.AreEqual(MembershipPasswordFormat.Hashed, Membership.Provider.PasswordFormat);
            // null is the password answer. The returned password must be at least six characters
            // long and must replace the old one.
            string reset = Membership.Provider.ResetPassword(name, null);
            Assert.That(reset.Length, Is.GreaterThanOrEqualTo(6));
            Assert.True(Membership.ValidateUser(name, reset));
            Assert.False(Membership.ValidateUser(name, "first1"));

            Assert.False(Membership.Provider.ChangePassword(name, "wrong1", "second2"));
            Assert.True(Membership.Provider.ChangePassword(name, reset, "second2"));
            Assert.True(Membership.ValidateUser(name, "second2"));
        }

        [Test]
        public void TestNumberOfUsersOnline()
        {
            int before = Membership.GetNumberOfUsersOnline();
            Create(NewName(), "secret1");
            Assert.AreEqual(before + 1, Membership.GetNumberOfUsersOnline());
        }

        [Test]
        public void TestCreateUserRefusesDuplicates()
        {
            string name = Create(NewName(), "secret1");
            MembershipCreateStatus status;

            // Each call repeats one field of the existing account and varies the other, so the
            // status shows which check refused it.
            Membership.Provider.CreateUser(NewName(), "secret1", name + "@mail.example", null, null, true, null, out status);
            Assert.AreEqual(MembershipCreateStatus.DuplicateEmail, status);
            Membership.Provider.CreateUser(name, "secret1", NewName() + "@mail.example", null, null, true, null, out status);
            Assert.AreEqual(MembershipCreateStatus.DuplicateUserName, status);
        }
    }
}
