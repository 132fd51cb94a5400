/*
 * Extends the membership user with its own id, password, role id and backing fields, so the
 * overridden user name and lock-out state come from this class rather than the base membership
 * storage.
 */
using System.Web;
using System.Web.Security;

namespace posttracker.Classes
{
    public class User : MembershipUser
    {
        protected string _Username;
        protected bool _IsLockedOut;

        public int Id { get; set; }
        /// <summary>
        /// Read-only, so SetUserName is the only way to assign it; until then it returns null.
        /// </summary>
        public override string UserName
        {
            get { return _Username; }
        }
        public string UserNameTransfered { get; set; }
        public string Password { get; set; }
        public override string Email { get; set; }
        public int RoleId { get; set; }

        public override bool IsLockedOut
        {
            get
            {
                return _IsLockedOut;
            }
        }

        public void SetUserName(string userName)
        {
            _Username = userName;
        }
    }
}
