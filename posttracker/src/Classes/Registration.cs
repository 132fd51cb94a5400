/*
 * Client for a remote user API used by the membership provider: each method opens a WebClient,
 * POSTs JSON to a path under the apiUrl app setting and parses the JSON reply. Most requests wrap
 * a User as { item, id }, where id holds 0 or a flag sent as 1 or 0; paging calls send pageIndex
 * in id and pageSize in index. Most methods read the same reply text both as an
 * HttpResponseMessage, for IsSuccessStatusCode, and as the data type. Only WebException is caught,
 * and each method maps it to its own result. No state is kept between calls.
 */
using posttracker.Classes.Interfaces;
using System;
using System.Collections.Generic;
using System.Web.Security;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Web.Configuration;

namespace posttracker.Classes
{
    /// <summary>
    /// Has no fields, so every call is independent and one instance can serve any number of calls.
    /// </summary>
    public class Registration : IRegistration
    {
        /// <summary>
        /// Posts the User itself as the body, not wrapped in { item, id }; on success the Id from
        /// the reply is written into the caller's User object.
        /// </summary>
        public MembershipCreateStatus Register(ref User user)
        {
            MembershipCreateStatus status = MembershipCreateStatus.ProviderError;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";

                var json = JsonConvert.SerializeObject(user);

                try
                {
                    // UploadString resolves its relative path against this base, so apiUrl needs a
                    // trailing slash for the path to be appended rather than replacing the last
                    // segment of the base.
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    // UploadString with no method argument sends a POST and blocks until the whole
                    // reply body has been read as a string.
                    var response = client.UploadString("api/user/postuser", json);

                    // A body with no StatusCode field keeps the HttpResponseMessage constructor
                    // default of 200 OK, so IsSuccessStatusCode is then true; a body of JSON null
                    // gives null here.
                    var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                    // The same body is read again as a User; success needs both a 2xx status and a
                    // non-null user.
                    var userResponse = (User)JsonConvert.DeserializeObject(response, typeof(User));
                    if (httpResponse.IsSuccessStatusCode && userResponse != null)
                    {
                        status = MembershipCreateStatus.Success;
                        user.Id = userResponse.Id;
                    }
                    else
                        status = MembershipCreateStatus.UserRejected;
                }
                catch (WebException)
                {
                    // Only a failed request lands here as ProviderError; a reply that arrives but
                    // fails the checks gives UserRejected instead.
                    status = MembershipCreateStatus.ProviderError;
                }
            }
            return status;
        }

        /// <summary>
        /// Wraps the user as { item, id } with id repeating user.Id, returns nothing on success,
        /// and throws HttpRequestException with the same message whether the reply was not 2xx or
        /// the request itself failed.
        /// </summary>
        public void Update(User user)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";

                var json = JsonConvert.SerializeObject(
                    new
                    {
                        item = user,
                        id = user.Id
                    });

                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var response = client.UploadString("api/user/putuser", json);

                    var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException("User update fault.");
                    }
                }
                catch (WebException)
                {
                    // The WebException is replaced, not wrapped, so callers see only the
                    // HttpRequestException.
                    throw new HttpRequestException("User update fault.");
                }
            }
        }

        /// <summary>
        /// Sends a User with only Email set; a null or empty email throws ArgumentException before
        /// any request, and a non-2xx reply, a reply without a user, or a failed request gives
        /// null.
        /// </summary>
        public User GetUserByEmail(string email)
        {
            if (!string.IsNullOrEmpty(email))
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";

                    try
                    {
                        client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                        var json = JsonConvert.SerializeObject(
                        new
                        {
                            item = new User() { Email = email },
                            id = 0
                        });

                        var response = client.UploadString("api/user/getuserbyemail/", json);

                        var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                        var userResponse = (User)JsonConvert.DeserializeObject(response, typeof(User));
                        // Unlike Register, httpResponse is checked for null here, so a reply body
                        // of JSON null yields null rather than an exception.
                        if (httpResponse != null && httpResponse.IsSuccessStatusCode && userResponse != null)
                        {
                            // The name arrives in UserNameTransfered and is handed to SetUserName
                            // before the user is returned; the GetUser overloads and the list
                            // methods do the same.
                            userResponse.SetUserName(userResponse.UserNameTransfered);
                            return userResponse;
                        }
                        return null;
                    }
                    catch (WebException)
                    {
                        return null;
                    }
                }
            }
            throw new ArgumentException("Email can not be empty.");
        }

        /// <summary>
        /// Sends a User built from the name, with deleteAllRelatedData passed as id 1 or 0; true
        /// needs a 2xx reply that also parses to a non-null User. An empty name throws
        /// ArgumentException, and a failed request gives false.
        /// </summary>
        public bool DeleteUser(string name, bool deleteAllRelatedData)
        {
            if (!string.IsNullOrEmpty(name))
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    try
                    {
                        client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                        var user = new User();
                        user.SetUserName(name);
                        var json = JsonConvert.SerializeObject(
                          new
                          {
                              item = user,
                              id = deleteAllRelatedData ? 1 : 0,
                          });

                        var response = client.UploadString("api/user/deleteuser/", json);

                        var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                        var userResponse = (User)JsonConvert.DeserializeObject(response, typeof(User));
                        if (httpResponse.IsSuccessStatusCode && userResponse != null)
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (WebException)
                    {
                        return false;
                    }
                }
            }
            throw new ArgumentException("Email can not be empty.");
        }

        /// <summary>
        /// Sends the name in UserNameTransfered and the password exactly as passed in, which from
        /// WebApiMembershipProvider is already its SHA-512 string. True needs only a non-null 2xx
        /// reply, not a user object; either argument null or empty throws ArgumentException.
        /// </summary>
        public bool ValidateUser(string name, string password)
        {
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(password))
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";

                    try
                    {
                        client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                        var json = JsonConvert.SerializeObject(
                           new
                           {
                               item = new User() { UserNameTransfered = name, Password = password },
                               id = 0
                           });

                        var response = client.UploadString("api/user/AuthenticateUser/", json);

                        var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                        if (httpResponse != null && httpResponse.IsSuccessStatusCode)
                        {
                            return true;
                        }
                        return false;

                    }
                    catch (WebException)
                    {
                        return false;
                    }
                }
            }
            throw new ArgumentException("Parametrs can not be empty.");
        }

        /// <summary>
        /// Fetches by numeric Id with updateLastActivityDate sent as id 1 or 0; an id of 0 or less,
        /// as in GetUser(0, false), throws ArgumentException without a request, and any failure
        /// gives null.
        /// </summary>
        public User GetUser(int id, bool updateLastActivityDate)
        {
            if (id > 0)
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    try
                    {
                        client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                        var user = new User();
                        user.Id = id;
                        var json = JsonConvert.SerializeObject(
                           new
                           {
                               item = user,
                               id = updateLastActivityDate ? 1 : 0
                           });

                        var response = client.UploadString("api/user/getuser/", json);

                        var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                        var userResponse = (User)JsonConvert.DeserializeObject(response, typeof(User));
                        if (httpResponse.IsSuccessStatusCode && userResponse != null)
                        {
                            userResponse.SetUserName(userResponse.UserNameTransfered);
                            return userResponse;
                        }
                        return null;
                    }
                    catch (WebException)
                    {
                        return null;
                    }
                }
            }
            throw new ArgumentException("Email can not be empty.");
        }

        /// <summary>
        /// Same endpoint and result handling as the Id overload, but the User is built from the
        /// name instead of an Id; an empty name throws ArgumentException.
        /// </summary>
        public User GetUser(string name, bool updateLastActivityDate)
        {
            if (!string.IsNullOrEmpty(name))
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    try
                    {
                        client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                        var user = new User();
                        user.SetUserName(name);
                        var json = JsonConvert.SerializeObject(
                           new
                           {
                               item = user,
                               id = updateLastActivityDate ? 1 : 0
                           });

                        var response = client.UploadString("api/user/getuser/", json);

                        var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                        var userResponse = (User)JsonConvert.DeserializeObject(response, typeof(User));
                        if (httpResponse.IsSuccessStatusCode && userResponse != null)
                        {
                            userResponse.SetUserName(userResponse.UserNameTransfered);
                            return userResponse;
                        }
                        return null;
                    }
                    catch (WebException)
                    {
                        return null;
                    }
                }
            }
            throw new ArgumentException("Email can not be empty.");
        }

        /// <summary>
        /// Requests one page with pageIndex in id and pageSize in index and reads the reply as
        /// PutUserRequestCollection. Each User is added to a MembershipUserCollection, which
        /// requires User to derive from MembershipUser. Unlike the Find methods, a failed request
        /// is rethrown, so totalRecords needs no value on that path.
        /// </summary>
        public MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var users = new MembershipUserCollection();
                    var json = JsonConvert.SerializeObject(
                     new
                     {
                         id = pageIndex,
                         index = pageSize
                     });

                    var response = client.UploadString("api/user/getallusers/", json);

                    var userResponse = (PutUserRequestCollection)JsonConvert.DeserializeObject(response, typeof(PutUserRequestCollection));
                    // Set before the null check so the out parameter has a value when the reply
                    // carries no collection; a reply with count 7 but no userCollection still
                    // yields 0 and an empty collection.
                    totalRecords = 0;
                    if (userResponse.userCollection != null)
                    {
                        var userCollection = userResponse.userCollection;
                        totalRecords = userResponse.count;
                        foreach (var user in userCollection)
                        {
                            user.SetUserName(user.UserNameTransfered);
                            // MembershipUserCollection keys its entries by UserName, so Add throws
                            // if one page holds two users with the same name.
                            users.Add(user);
                        }
                    }
                    return users;
                }
                catch (WebException)
                {
                    // The original WebException is replaced by one with a fixed message.
                    throw new WebException("Error on user request.");
                }
            }
        }

        /// <summary>
        /// Posts a RequestCollection holding the cut-off time and reads the whole reply as a bare
        /// integer; a failed request gives 0, the same value as no users online.
        /// </summary>
        public int GetNumberOfUsersOnline(DateTime timeFrom)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var reqcol = new RequestCollection();
                    reqcol.datetime = timeFrom;
                    var json = JsonConvert.SerializeObject(reqcol);

                    var response = client.UploadString("api/user/getnumberofusersonline/", json);

                    // A body of JSON null makes this unboxing cast throw NullReferenceException,
                    // which the WebException handler does not catch.
                    return (int)JsonConvert.DeserializeObject(response, typeof(int));
                }
                catch (WebException)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the Password field of a 2xx reply as the API sends it, an empty string for a
        /// non-2xx reply, and rethrows a failed request as a new WebException; the name is not
        /// checked for empty before sending.
        /// </summary>
        public string GetPassword(string name)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var user = new User();
                    user.SetUserName(name);
                    var json = JsonConvert.SerializeObject(
                    new
                    {
                        item = user,
                        id = 0
                    });

                    var response = client.UploadString("api/user/getpassword/", json);

                    var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        var userResponse = (User)JsonConvert.DeserializeObject(response, typeof(User));
                        return userResponse.Password;
                    }
                }
                catch (WebException)
                {
                    throw new WebException("Error on user request.");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Fields are placed as the code shows: name into Email, oldPassword through SetUserName
        /// and newPassword into Password, so changing this mapping changes what the endpoint
        /// receives. True only on a 2xx reply.
        /// </summary>
        public bool ChangePassword(string name, string oldPassword, string newPassword)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var user = new User();
                    user.SetUserName(oldPassword);
                    user.Password = newPassword;
                    user.Email = name;
                    var json = JsonConvert.SerializeObject(
                    new
                    {
                        item = user,
                        id = 0
                    });

                    var response = client.UploadString("api/user/changepassword/", json);

                    var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        return true;
                    }
                }
                catch (WebException)
                {
                    return false;
                }
            }
            // Reached when the reply is not 2xx; a failed request returns false from the catch
            // instead.
            return false;
        }

        /// <summary>
        /// Same paging, parsing and name handling as GetAllUsers, with the pattern sent under the
        /// name key; a failed request returns an empty collection with totalRecords 0 instead of
        /// throwing.
        /// </summary>
        public MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Created outside the try so the catch can return it empty.
                var users = new MembershipUserCollection();
                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var json = JsonConvert.SerializeObject(
                     new
                     {
                         name = usernameToMatch,
                         id = pageIndex,
                         index = pageSize
                     });

                    var response = client.UploadString("api/user/findusersbyname/", json);

                    var userResponse = (PutUserRequestCollection)JsonConvert.DeserializeObject(response, typeof(PutUserRequestCollection));
                    totalRecords = 0;
                    if (userResponse.userCollection != null)
                    {
                        var userCollection = userResponse.userCollection;
                        totalRecords = userResponse.count;
                        foreach (var user in userCollection)
                        {
                            user.SetUserName(user.UserNameTransfered);
                            users.Add(user);
                        }
                    }
                    return users;
                }
                catch (WebException)
                {
                    totalRecords = 0;
                    return users;
                }
            }
        }

        /// <summary>
        /// Matches FindUsersByName except for the endpoint; the email pattern also travels under
        /// the name key.
        /// </summary>
        public MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var users = new MembershipUserCollection();
                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var json = JsonConvert.SerializeObject(
                     new
                     {
                         name = emailToMatch,
                         id = pageIndex,
                         index = pageSize
                     });

                    var response = client.UploadString("api/user/findusersbyemail/", json);

                    var userResponse = (PutUserRequestCollection)JsonConvert.DeserializeObject(response, typeof(PutUserRequestCollection));
                    totalRecords = 0;
                    if (userResponse.userCollection != null)
                    {
                        var userCollection = userResponse.userCollection;
                        totalRecords = userResponse.count;
                        foreach (var user in userCollection)
                        {
                            user.SetUserName(user.UserNameTransfered);
                            users.Add(user);
                        }
                    }
                    return users;
                }
                catch (WebException)
                {
                    totalRecords = 0;
                    return users;
                }
            }
        }

        /// <summary>
        /// Sends a User built from the name and returns true only for a 2xx reply; a non-2xx reply
        /// or a failed request gives false.
        /// </summary>
        public bool UnlockUser(string name)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    client.BaseAddress = WebConfigurationManager.AppSettings["apiUrl"];
                    var user = new User();
                    user.SetUserName(name);
                    var json = JsonConvert.SerializeObject(
                    new
                    {
                        item = user,
                        id = 0
                    });

                    var response = client.UploadString("api/user/unlockuser/", json);

                    var httpResponse = (HttpResponseMessage)JsonConvert.DeserializeObject(response, typeof(HttpResponseMessage));
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        return true;
                    }
                }
                catch (WebException)
                {
                    return false;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Shape of a paged list reply: Newtonsoft fills the public field userCollection and the
    /// property count from the JSON keys, matching names without regard to case. A missing
    /// userCollection stays null, which callers treat as an empty page with totalRecords 0.
    /// </summary>
    public class PutUserRequestCollection
    {
        public IEnumerable<User> userCollection;
        int count_;
        public int count
        {
            get { return count_;}
            set { count_ = value; }
        }
    }

    /// <summary>
    /// Request body for the online count; it serializes to a single datetime key holding the
    /// cut-off time.
    /// </summary>
    public class RequestCollection
    {
        public DateTime datetime;
    }
}
