/*
 * Drives the site's pages over HTTP as a user would. Browser sends GET and form POST requests
 * against the siteUrl setting. It keeps cookies so a sign-in lasts across calls, and it copies
 * each page's hidden fields into the next post so the page accepts the postback. Register reads
 * the CreateUserWizard's generated field names from the page before filling them in. The tests
 * judge sign-in by whether MyTracks appears.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using NUnit.Framework;

namespace nUnitTests
{
    /// <summary>
    /// The site's pages over HTTP, as run.sh starts them in fastcgi-mono-server4 behind nginx with the
    /// stand-ins.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// Heading text whose presence the tests take as proof that the browser is signed in.
        /// </summary>
        private const string MyTracks = "Мои отправления";

        [Test]
        public void TestLogInBySqlAndByProvider()
        {
            // Login.aspx's SQL check compares the stored hash with the typed password's hash.
            var admin = new Browser();
            // The form is posted with the hidden fields of the page just opened, and the admin
            // account's list is expected to hold a lower-case track number.
            string page = admin.Submit(admin.Open("Account/Login.aspx"), "Account/Login.aspx",
                "LoginUser$UserName", "admin", "LoginUser$Password", "admin123", "LoginUser$LoginButton", "Log In");
            Assert.That(page, Does.Contain(MyTracks).And.Contain("rf094887335sg"));

            // The home page's log-in box leaves the check to the provider.
            string name = Register(new Browser(), "RegisterBox$RegisterUser$", "secret1");
            // A new Browser has no cookies, so it starts signed out, even though Register signed
            // in the other one.
            var user = new Browser();
            page = user.Open("");
            page = user.Submit(page, "Default.aspx", "LoginBox$LoginUser$UserName", name,
                "LoginBox$LoginUser$Password", "wrong1", "LoginBox$LoginUser$LoginButton", "Log In");
            Assert.That(page, Does.Not.Contain(MyTracks));
            // The retry posts from the page the failed attempt returned, so its hidden fields are
            // current.
            page = user.Submit(page, "Default.aspx", "LoginBox$LoginUser$UserName", name,
                "LoginBox$LoginUser$Password", "secret1", "LoginBox$LoginUser$LoginButton", "Log In");
            Assert.That(page, Does.Contain(MyTracks));
        }

        [Test]
        public void TestRegisterAndChangePassword()
        {
            var browser = new Browser();
            // While signed out, the password page is expected to show the log-in form instead of
            // the change form.
            Assert.That(browser.Open("Account/ChangePassword.aspx"), Does.Contain("LoginUser$UserName"));

            string name = Register(browser, "RegisterUser$", "secret1", "http://example.com/");
            const string form = "ChangeUserPassword$ChangePasswordContainerID$";
            string page = browser.Submit(browser.Open("Account/ChangePassword.aspx"), "Account/ChangePassword.aspx",
                form + "CurrentPassword", "secret1", form + "NewPassword", "secret2", form + "ConfirmNewPassword", "secret2",
                form + "ChangePasswordPushButton", "Change Password");
            // After a change the control shows a success view; its Continue button must be pressed
            // to reach the confirmation text.
            page = browser.Submit(page, "Account/ChangePassword.aspx", "ChangeUserPassword$SuccessContainerID$ContinuePushButton", "Continue");
            Assert.That(page, Does.Contain("Пароль изменен"));

            var again = new Browser();
            page = again.Submit(again.Open("Account/Login.aspx"), "Account/Login.aspx",
                "LoginUser$UserName", name, "LoginUser$Password", "secret2", "LoginUser$LoginButton", "Log In");
            Assert.That(page, Does.Contain(MyTracks));
        }

        [Test]
        public void TestTrackAsVisitorAndAsSignedInUser()
        {
            var visitor = new Browser();
            string page = visitor.Open("");
            // Both posts reuse the first home page's hidden fields; the first one, with an empty
            // number, must bring the validation message.
            Assert.That(visitor.Submit(page, "Default.aspx", "TrackNumberBox", "", "CountryList", "0", "TrackButton", "Отследить"),
                Does.Contain("Введите трек-номер."));
            page = visitor.Submit(page, "Default.aspx", "TrackNumberBox", "RF094887335SG", "CountryList", "0", "TrackButton", "Отследить");
            Assert.That(page, Does.Contain("Почта Сингапура").And.Contain("MINSK PI 2").And.Not.Contain(MyTracks));

            var user = new Browser();
            Register(user, "RegisterUser$", "secret1");
            page = user.Submit(user.Open(""), "Default.aspx", "TrackNumberBox", "RA123456785CN", "CountryList", "2", "TrackButton", "Отследить");
            // Cutting the page at the heading limits the checks to the user's own list. If the
            // heading is missing, IndexOf gives -1 and Substring throws
            // ArgumentOutOfRangeException.
            Assert.That(page.Substring(page.IndexOf(MyTracks)), Does.Contain("RA123456785CN").And.Contain("SHANGHAI EMS").And.Not.Contain("rf094887335sg"));
        }

        [Test]
        public void TestLookUpTrackById()
        {
            var browser = new Browser();
            string page = browser.Submit(browser.Open(""), "Default.aspx", "DisplyingData$TextBox1", "2", "DisplyingData$Button1", "Найти");
            Assert.That(page, Does.Contain("<td>SHANGHAI EMS</td>").And.Contain("<td>RA123456785CN</td>"));
            // A number that finds no track empties the grid.
            page = browser.Submit(page, "Default.aspx", "DisplyingData$TextBox1", "99", "DisplyingData$Button1", "Найти");
            Assert.That(page, Does.Not.Contain("<td>SHANGHAI EMS</td>"));
        }

        [Test]
        public void TestAboutPage()
        {
            Assert.That(new Browser().Open("About.aspx"), Does.Contain("<h2>О сайте</h2>"));
        }

        /// <summary>
        /// Registers a new account with the CreateUserWizard whose fields start with the prefix, on the page
        /// that holds it (Register.aspx with the return address); the browser is signed in afterwards.
        /// </summary>
        private static string Register(Browser browser, string prefix, string password, string returnUrl = "")
        {
            // A prefix starting with RegisterBox means the wizard on the home page. Otherwise
            // Register.aspx is used, where an empty returnUrl still sends "ReturnUrl=" with no
            // value.
            string path = prefix.StartsWith("RegisterBox") ? "Default.aspx" : "Account/Register.aspx?ReturnUrl=" + HttpUtility.UrlEncode(returnUrl);
            string name = "pt" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string page = browser.Open(path);
            // The wizard step gets a generated id, so it is read from the UserName input's name:
            // name="RegisterUser$ctl01$UserName" gives "ctl01", and no match gives an empty
            // string.
            string step = Regex.Match(page, "name=\"" + Regex.Escape(prefix) + "(ctl\\d+)\\$UserName\"").Groups[1].Value;
            // Posting the button's name with a value is how ASP.NET learns which button was
            // pressed.
            string next = Regex.Match(page, "name=\"(" + Regex.Escape(prefix) + "[^\"]*StepNextButtonButton)\"").Groups[1].Value;
            string field = prefix + step + "$";
            page = browser.Submit(page, path, field + "UserName", name, field + "Password", password,
                field + "ConfirmPassword", password, field + "Email", name + "@mail.example", next, "Create User");
            // Register.aspx goes on to the home page when the return address is empty or off this site.
            Assert.That(path == "Default.aspx" ? browser.Open("") : page, Does.Contain(MyTracks));
            return name;
        }

        /// <summary>
        /// Opens pages and posts their forms with their hidden fields, keeping the cookies.
        /// </summary>
        private class Browser
        {
            /// <summary>
            /// Each Browser has its own container, so its sign-in cookie goes with every later
            /// request it makes and never to other Browsers.
            /// </summary>
            private readonly CookieContainer cookies = new CookieContainer();
            private readonly Uri site = new Uri(ConfigurationManager.AppSettings["siteUrl"]);

            public string Open(string path)
            {
                return Send(path, null);
            }

            public string Submit(string page, string path, params string[] fields)
            {
                // Only hidden inputs with attributes in the order type, name, id, value are found;
                // values are HTML-decoded here and URL-encoded again when sent.
                var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                    .Cast<Match>().Select(m => new[] { m.Groups[1].Value, HttpUtility.HtmlDecode(m.Groups[2].Value) }).ToList();
                // fields holds name and value pairs, so an odd count throws
                // IndexOutOfRangeException. They follow the hidden fields, so a name present in
                // both is sent twice.
                for (int i = 0; i < fields.Length; i += 2)
                    form.Add(new[] { fields[i], fields[i + 1] });
                return Send(path, string.Join("&", form.Select(f => HttpUtility.UrlEncode(f[0]) + "=" + HttpUtility.UrlEncode(f[1]))));
            }

            private string Send(string path, string form)
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(site, path));
                request.CookieContainer = cookies;
                if (form != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    var body = Encoding.UTF8.GetBytes(form);
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                // GetResponse throws WebException for an error status, so a failing page fails the
                // test with that exception.
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
