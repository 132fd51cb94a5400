/*
 * ASP.NET membership provider with no user store of its own: user operations are forwarded to an
 * IRegistration, created in the constructor as a Registration that calls a web API. Initialize
 * reads lockout and password settings from the provider's config entry, falling back to defaults,
 * and the read-only properties report them. Passwords are hashed with SHA-512 into a string before
 * CreateUser, ValidateUser and ChangePassword send them. CreateUser checks the email and then the
 * name for duplicates through the same API before registering.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.Security;
using posttracker.Classes.Interfaces;
using System.Configuration.Provider;
using System.Security.Cryptography;

namespace posttracker.Classes
{
    public class WebApiMembershipProvider : MembershipProvider
    {
        // General provider members
        private string pApplicationName;
        private bool pEnablePasswordReset;
        private bool pEnablePasswordRetrieval;
        private bool pRequiresQuestionAndAnswer;
        private bool pRequiresUniqueEmail;
        private int pMaxInvalidPasswordAttempts;
        private int pPasswordAttemptWindow;
        private MembershipPasswordFormat pPasswordFormat;
        private string pPasswordStrengthRegularExpression;
        private int pMinRequiredNonAlphanumericCharacters;
        private int pMinRequiredPasswordLength;
        /// <summary>
        /// Set in the constructor to a Registration and used by every forwarding method.
        /// </summary>
        private IRegistration reg;

        public WebApiMembershipProvider()
        {
            reg = new Registration();
            // Set here so EnablePasswordReset reports true even before Initialize runs; Initialize
            // then overwrites it from config.
            pEnablePasswordReset = true;
        }

        /// <summary>
        /// Missing or empty values fall back to defaults such as 5 invalid attempts, an attempt
        /// window of 10 and password reset enabled. Values that are present must parse, since
        /// Convert.ToInt32 and Convert.ToBoolean throw FormatException on text like "five" or
        /// "yes".
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            if (name == null || name.Length == 0)
                name = "WebApiMembershipProvider";
            // Removed first because NameValueCollection.Add on an existing key appends a second
            // value instead of replacing the first.
            if (String.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "API Membership provider");
            }
            base.Initialize(name, config);
            pApplicationName = GetConfigValue(config["applicationName"],
                                                    System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath);
            pMaxInvalidPasswordAttempts = System.Convert.ToInt32(
                GetConfigValue(config["maxInvalidPasswordAttempts"], "5"));
            pPasswordAttemptWindow = System.Convert.ToInt32(
                GetConfigValue(config["passwordAttemptWindow"], "10"));
            pEnablePasswordReset = System.Convert.ToBoolean(
                GetConfigValue(config["enablePasswordReset"], "true"));
            pEnablePasswordRetrieval = System.Convert.ToBoolean(
                GetConfigValue(config["enablePasswordRetrieval"], "true"));
            pRequiresQuestionAndAnswer = System.Convert.ToBoolean(
                GetConfigValue(config["requiresQuestionAndAnswer"], "false"));
            pRequiresUniqueEmail = System.Convert.ToBoolean(
                GetConfigValue(config["requiresUniqueEmail"], "true"));
            var passwordFormat = config["passwordFormat"];
            if (passwordFormat == null)
            {
                passwordFormat = "Hashed";
            }

            // The match is exact and case-sensitive, so "hashed" throws ProviderException, while a
            // missing value counts as Hashed. The setting only changes what PasswordFormat
            // reports; passwords are hashed with SHA-512 whatever it says.
            switch (passwordFormat)
            {
                case "Hashed":
                    pPasswordFormat = MembershipPasswordFormat.Hashed;
                    break;
                case "Encrypted":
                    pPasswordFormat = MembershipPasswordFormat.Encrypted;
                    break;
                case "Clear":
                    pPasswordFormat = MembershipPasswordFormat.Clear;
                    break;
                default:
                    throw new ProviderException("Password format not supported.");
            }
        }

        private string GetConfigValue(string configValue, string defaultValue)
        {
            if (String.IsNullOrEmpty(configValue))
                return defaultValue;

            return configValue;
        }

        #region membership methods

        /// <summary>
        /// Each duplicate check is a round trip to the API, and a null or empty email or name makes
        /// Registration throw ArgumentException during the lookup. The returned User is the object
        /// given to Register, with its Id filled in only on success, so callers must check
        /// createStatus rather than the return value.
        /// </summary>
        public override MembershipUser CreateUser(string name, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus createStatus)
        {
            // GetUserNameByEmail returns an empty string when no user has this email, so any
            // non-empty name means the email is taken.
            if (!String.IsNullOrEmpty(GetUserNameByEmail(email)))
            {
                createStatus = MembershipCreateStatus.DuplicateEmail;
                return null;
            }

            else if (GetUser(name, false) != null)
            {
                createStatus = MembershipCreateStatus.DuplicateUserName;
                return null;
            }
            else
            {
                password = EncryptPassword(password);
                var user = new User() { Password = password, Email = email };
                user.SetUserName(name);
                createStatus = reg.Register(ref user);
                return user;
            }
        }

        /// <summary>
        /// Hashes the UTF-16 bytes with the SHA-512 override below and reads the 64-byte digest
        /// back as UTF-16, giving a 32-character string; "abc" becomes 6 bytes, then 64 hash bytes,
        /// then 32 characters. The same password always yields the same string, matching what
        /// CreateUser sent. Byte pairs that are not valid UTF-16 become replacement characters, so
        /// the string cannot be turned back into the exact digest.
        /// </summary>
        public string EncryptPassword(string password)
        {
            var bytes = Encoding.Unicode.GetBytes(password);
            return Encoding.Unicode.GetString(EncryptPassword(bytes));
        }

        private static string Encrypt(string plaintextValue)
        {
            var plaintextBytes = Encoding.Unicode.GetBytes(plaintextValue);
            string[] purposes = { "Private message", "Recipient: API" };
            return Encoding.Unicode.GetString(MachineKey.Protect(plaintextBytes, purposes));
        }

        private static string Decrypt(string encryptedValue)
        {
            try
            {
                string[] purposes = { "Private message", "Recipient: API" };
                var decypheredBytes = MachineKey.Unprotect(Encoding.Unicode.GetBytes(encryptedValue), purposes);
                return Encoding.Unicode.GetString(decypheredBytes);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The cast requires a User, which is what this provider's GetUser methods return; any
        /// other MembershipUser subclass throws InvalidCastException.
        /// </summary>
        public override void UpdateUser(MembershipUser user)
        {
            reg.Update((User)user);
        }

        public override bool DeleteUser(string name, bool deleteAllRelatedData)
        {
            return reg.DeleteUser(name, deleteAllRelatedData);
        }

        /// <summary>
        /// An empty password still hashes to a 32-character string, so it passes Registration's
        /// empty check and reaches the API, while an empty name throws ArgumentException there.
        /// </summary>
        public override bool ValidateUser(string name, string password)
        {
            return reg.ValidateUser(name, EncryptPassword(password));
        }

        /// <summary>
        /// Any key whose ToString parses as an int works, such as 42 or "42"; anything else, such
        /// as a Guid, gives null without a request, and parsed ids of 0 or less make Registration
        /// throw.
        /// </summary>
        public override MembershipUser GetUser(object providerUserKey, bool updateLastActivityDate)
        {
            User user = null;
            int id;
            if (int.TryParse(providerUserKey.ToString(), out id))
            {
                user = reg.GetUser(id, updateLastActivityDate);
            }
            return user;
        }

        public override MembershipUser GetUser(string name, bool updateLastActivityDate)
        {
            var user = reg.GetUser(name, updateLastActivityDate);
            if (user == null)
                return null;
            return user;
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            var users = reg.GetAllUsers(pageIndex, pageSize, out totalRecords);
            if (users == null)
                return new MembershipUserCollection();
            return users;
        }

        /// <summary>
        /// Returns an empty string, not null, when no user matches or the request fails, which is
        /// the case CreateUser tests for.
        /// </summary>
        public override string GetUserNameByEmail(string Email)
        {
            var user = reg.GetUserByEmail(Email);
            if (user == null)
                return string.Empty;
            return user.UserName;
        }

        /// <summary>
        /// The window is in minutes and the time is local: at 10:30 with a 15-minute window the API
        /// is asked about activity since 10:15.
        /// </summary>
        public override int GetNumberOfUsersOnline()
        {
            var onlineSpan = new TimeSpan(0, System.Web.Security.Membership.UserIsOnlineTimeWindow, 0);
            var timeFrom = System.DateTime.Now.Subtract(onlineSpan);
            return reg.GetNumberOfUsersOnline(timeFrom);
        }

        /// <summary>
        /// Checks the static Membership.EnablePasswordReset, which reads the default configured
        /// provider rather than this instance. The generated password is 6 characters with at least
        /// 2 non-alphanumeric ones; the caller receives it in plain text, or an empty string if the
        /// API refuses the change.
        /// </summary>
        public override string ResetPassword(string name, string answer)
        {
            if (Membership.EnablePasswordReset)
            {
                var newPassword = Membership.GeneratePassword(6, 2);
                var args = new ValidatePasswordEventArgs(name, newPassword, false);

                OnValidatingPassword(args);
                if (args.Cancel)
                {
                    throw new ProviderException("Generated password incorrect.");
                }
                // The value fetched from the API is sent unchanged as the old password while the
                // new one is hashed; a failed fetch throws WebException out of this method.
                var oldPassword = GetPassword(name);
                if (reg.ChangePassword(name, oldPassword, EncryptPassword(newPassword)))
                {
                    return newPassword;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Both arguments must be plain text, since both are hashed before Registration packs them
        /// into the request.
        /// </summary>
        public override bool ChangePassword(string name, string oldPassword, string newPassword)
        {
            return reg.ChangePassword(name, EncryptPassword(oldPassword), EncryptPassword(newPassword));
        }

        /// <summary>
        /// Uses the static Membership.EnablePasswordRetrieval of the default provider. The value
        /// returned is whatever the API sends in Password, and CreateUser sent that password
        /// hashed.
        /// </summary>
        public override string GetPassword(string name, string answer)
        {
            if (Membership.EnablePasswordRetrieval)
            {
                if (RequiresQuestionAndAnswer)
                    throw new NotImplementedException();
                return GetPassword(name);
            }
            else
                throw new ProviderException("Get password disabled.");
        }

        /// <summary>
        /// Skips the retrieval checks, which lets ResetPassword call it directly.
        /// </summary>
        private string GetPassword(string name)
        {
            return reg.GetPassword(name);
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            throw new NotImplementedException();
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            var users = reg.FindUsersByName(usernameToMatch, pageIndex, pageSize, out totalRecords);
            if (users == null)
                return new MembershipUserCollection();
            return users;
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            var users = reg.FindUsersByEmail(emailToMatch, pageIndex, pageSize, out totalRecords);
            if (users == null)
                return new MembershipUserCollection();
            return users;
        }

        public override bool UnlockUser(string name)
        {
            return reg.UnlockUser(name);
        }

        /// <summary>
        /// Cancels a password shorter than 6 characters, then lets the base raise
        /// ValidatingPassword so subscribers can cancel as well; ResetPassword's 6-character
        /// passwords pass the length check exactly.
        /// </summary>
        protected override void OnValidatingPassword(ValidatePasswordEventArgs e)
        {
            if (e.Password.Length < 6)
            {
                e.Cancel = true;
            }
            base.OnValidatingPassword(e);
        }

        public override bool EnablePasswordReset
        {
            get { return pEnablePasswordReset; }
        }

        public override bool EnablePasswordRetrieval
        {
            get { return pEnablePasswordRetrieval; }
        }

        public override bool RequiresQuestionAndAnswer
        {
            get { return pRequiresQuestionAndAnswer; }
        }

        public override bool RequiresUniqueEmail
        {
            get { return pRequiresUniqueEmail; }
        }

        public override MembershipPasswordFormat PasswordFormat
        {
            get { return pPasswordFormat; }
        }

        public override int MaxInvalidPasswordAttempts
        {
            get { return pMaxInvalidPasswordAttempts; }
        }

        public override int PasswordAttemptWindow
        {
            get { return pPasswordAttemptWindow; }
        }

        public override string ApplicationName
        {
            get { return pApplicationName; }
            set { pApplicationName = value; }
        }

        /// <summary>
        /// Initialize does not assign this field, nor those behind MinRequiredPasswordLength and
        /// PasswordStrengthRegularExpression, so the three properties report 0, 0 and null.
        /// </summary>
        public override int MinRequiredNonAlphanumericCharacters
        {
            get { return pMinRequiredNonAlphanumericCharacters; }
        }

        public override int MinRequiredPasswordLength
        {
            get { return pMinRequiredPasswordLength; }
        }

        public override string PasswordStrengthRegularExpression
        {
            get { return pPasswordStrengthRegularExpression; }
        }

        /// <summary>
        /// Always SHA-512, giving 64 bytes for any input; the hasher is disposed after each call.
        /// </summary>
        protected override byte[] EncryptPassword(byte[] password)
        {
            using (var sha512 = new SHA512Managed())
                return sha512.ComputeHash(password);
        }
        #endregion
    }
}
