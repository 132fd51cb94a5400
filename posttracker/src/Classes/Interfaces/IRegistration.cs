/*
 * Declares the account calls, one per membership operation. The paged lookups return one page as a
 * MembershipUserCollection and report the full match count through totalRecords.
 */
using System;
using System.Web.Security;

namespace posttracker.Classes.Interfaces
{
    /// <summary>
    /// Account operations of the posttracker Web API that WebApiMembershipProvider calls.
    /// </summary>
    public interface IRegistration
    {
        /// <summary>
        /// ref lets the implementation replace the caller's User, and the returned status tells
        /// success from the reason for refusal.
        /// </summary>
        MembershipCreateStatus Register(ref User user);
        void Update(User user);
        User GetUserByEmail(string email);
        bool DeleteUser(string name, bool deleteAllRelatedData);
        bool ValidateUser(string name, string password);
        User GetUser(int id, bool updateLastActivityDate);
        User GetUser(string name, bool updateLastActivityDate);
        MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords);
        int GetNumberOfUsersOnline(DateTime timeFrom);
        string GetPassword(string name);
        bool ChangePassword(string name, string oldPassword, string newPassword);
        MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords);
        MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords);
        bool UnlockUser(string name);
    }
}
