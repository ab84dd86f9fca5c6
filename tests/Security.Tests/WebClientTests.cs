/*
 * Drives the web client over HTTP as a browser would, while the remoting server runs beside it.
 * Each response records the final address after redirects and the page text. Post sends back the
 * shown form's hidden fields plus chosen fields, and Shown reads the text of a span by id. The one
 * test covers validation, admin login and work, the key and value table, logout and a guest login.
 * It checks the server console for the admin message and for the logout of the session id shown on
 * the page.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace RemotingExample.Tests
{
    public class WebClientTests
    {
        const string Site = "http://127.0.0.1:8080/";

        /// <summary>
        /// The cookie container keeps the site's cookies, so a login carries over to later
        /// requests.
        /// </summary>
        readonly HttpClient browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        string page;
        System.Uri address;

        void Get(string path)
        {
            Show(browser.GetAsync(Site + path).Result);
        }

        bool TryGet(string path)
        {
            try
            {
                Get(path);
                // A 502 page means the front server answers but the application behind it is not
                // up yet. A refused connection surfaces from Result as an AggregateException.
                return !page.Contains("502 Bad Gateway");
            }
            catch (System.AggregateException)
            {
                return false;
            }
        }

        // Posts the shown form back, with its hidden fields, as a press of one of its buttons.
        void Post(params string[] fields)
        {
            var form = new Dictionary<string, string>();
            // Copies every hidden input, HTML-decoded, so the postback carries the page's own
            // state back with it.
            foreach (Match hidden in Regex.Matches(page, "type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            // Fields come in name, value pairs. For example ("tbKey", "colour") sets form["tbKey"]
            // = "colour" and replaces a hidden field of that name, and naming a button with its
            // caption sends that button's press.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            Show(browser.PostAsync(address, new FormUrlEncodedContent(form)).Result);
        }

        void Show(HttpResponseMessage response)
        {
            // After redirects the request message holds the final URI. The tests compare it with
            // the login or default page, and Post sends the next form to it.
            address = response.RequestMessage.RequestUri;
            page = response.Content.ReadAsStringAsync().Result;
        }

        string Shown(string id)
        {
            // Takes the text up to the first closing span. When nothing matches, the group's value
            // is an empty string.
            return Regex.Match(page, "<span id=\"" + id + "\"[^>]*>(.*?)</span>").Groups[1].Value;
        }

        void LogIn(string name, string password)
        {
            Get("default.aspx");
            Assert.Equal("/Login.aspx", address.AbsolutePath);
            Post("tbName", name, "tbPassword", password, "btnSubmit", "Login");
            Assert.Equal("/default.aspx", address.AbsolutePath);
        }

        [Fact]
        public void UsersLogInWorkAndLogOutThroughTheSite()
        {
            using (var server = Program.StartServer())
            using (Program.StartWebClient())
            {
                // nginx and fastcgi-mono-server4 take a moment to listen.
                for (int i = 0; i < 100 && !TryGet("default.aspx"); i++)
                    System.Threading.Thread.Sleep(200);
                Assert.Equal("/Login.aspx", address.AbsolutePath);
                Post("tbName", "", "tbPassword", "", "btnSubmit", "Login");
                Assert.Equal("Login is required.", Shown("rvdName"));
                Assert.Equal("Password is required.", Shown("rvdPassword"));
                Get("default.aspx");
                Assert.Equal("/Login.aspx", address.AbsolutePath);

                LogIn("admin", "admin123");
                Assert.Equal("Current role : Adminitrator. Login: admin", Shown("lbStatus"));

                Post("btnPrintInfo", "Print info");
                // The session id printed here is the one the server must log when this user logs
                // out below.
                string sessionId = Regex.Match(Shown("lbDisplay"), "User SessionID: ([^<]+)<br>").Groups[1].Value;
                Assert.Contains("User Login: admin<br>", Shown("lbDisplay"));
                Assert.NotEqual("", sessionId);
                Post("tbText", "web test message", "btnAdminWork", "Admin work");
                Assert.Equal("Admin's work successfully done! Message sent!", Shown("lbDisplay"));
                server.WaitFor("Recivied admin's message: web test message");

                Post("tbKey", "colour", "tbValue", "green", "Button1", "Add");
                Assert.Matches("<td>colour</td><td>green</td>", page);
                Post("tbKey", "colour", "tbValue", "blue", "Button1", "Add");
                Assert.Contains("Key: 'colour' already exists", Shown("lbDisplay"));
                Post("tbKey", "", "tbValue", "", "Button1", "Add");
                Assert.Equal("Key is required.", Shown("rfvKey"));
                Assert.Equal("Value is required.", Shown("rfvValue"));

                Post("btnLogout", "Logout");
                Assert.Equal("/Login.aspx", address.AbsolutePath);
                server.WaitFor("User logout " + sessionId);

                LogIn("guest", "guest123");
                Assert.Equal("Current role : User. Login: guest", Shown("lbStatus"));
            }
        }
    }
}
