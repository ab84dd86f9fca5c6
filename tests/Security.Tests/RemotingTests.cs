/*
 * Runs one end-to-end remoting test against a started server process, with the client side
 * configured from the web site's config file. It checks sign-in over a first and later calls
 * across concurrent users, roles, logout, bad credentials, asynchronous calls and a call with no
 * context. It also reads the server's console to confirm that the admin message and the logout
 * reached it. Pressing Enter at the end must let the server exit with code 0.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using RemotingExample.BusinessFacade;
using RemotingExample.Security;
using Xunit;

namespace RemotingExample.Tests
{
    public class RemotingTests
    {
        [Fact]
        public void CallsAreAuthenticatedByPasswordThenBySession()
        {
            using (var server = Program.StartServer())
            {
                // The client side as Global.Application_Start loads it.
                RemotingConfiguration.Configure(Path.Combine(Program.Root, "src", "RemotingExample", "WebCl", "Web.config"));
                var system = new SomeSystem();

                // Users who log in at the same time, the first ones too, each keep their session on both sides.
                int kept = 0;
                // Runs the 100 logins on several threads at once. The count goes through
                // Interlocked because the bodies race, and each user must find its own context
                // object stored under its session id.
                Parallel.For(0, 100, i =>
                {
                    var user = new ClientSecurityContext("guest", "guest123");
                    // Two calls per user, so both the first call after login and a later one run
                    // while other users are still signing in.
                    system.GetUserData();
                    system.GetUserData();
                    if (SecurityContextContainer.GetInstance()[user.SessionID] == user)
                        Interlocked.Increment(ref kept);
                });
                Assert.Equal(100, kept);

                var admin = new ClientSecurityContext("admin", "admin123");
                system.GetUserData();
                Assert.Equal(AuthenticationStates.Authenticated, admin.AuthState);
                Assert.False(string.IsNullOrEmpty(admin.SessionID));
                Assert.True(admin.User.IsInRole("admin"));

                string info = system.PrintUserInfo();
                Assert.Contains("User Login: admin", info);
                Assert.Contains("User SessionID: " + admin.SessionID, info);
                system.DoAdminWork("remoting test message");
                server.WaitFor("Recivied admin's message: remoting test message");

                system.Logout(admin.SessionID);
                server.WaitFor("User logout " + admin.SessionID);
                // After logout the same context is no longer accepted, so the call must throw.
                Assert.ThrowsAny<Exception>(() => system.GetUserData());

                new ClientSecurityContext("admin", "wrong");
                Assert.ThrowsAny<Exception>(() => system.GetUserData());
                new ClientSecurityContext("nobody", "admin123");
                Assert.ThrowsAny<Exception>(() => system.GetUserData());

                var guest = new ClientSecurityContext("guest", "guest123");
                system.GetUserData();
                Assert.True(guest.User.IsInRole("user"));
                Assert.False(guest.User.IsInRole("admin"));

                // An asynchronous call signs in, then sends the session id, as a synchronous one does.
                var asyncGuest = new ClientSecurityContext("guest", "guest123");
                Func<string> getUserData = system.GetUserData;
                // BeginInvoke runs the call on another thread and EndInvoke returns its result, so
                // the context must reach that thread too, for the first call and for the second.
                Assert.Equal("Name", getUserData.EndInvoke(getUserData.BeginInvoke(null, null)));
                Assert.Equal(AuthenticationStates.Authenticated, asyncGuest.AuthState);
                Assert.Equal("Name", getUserData.EndInvoke(getUserData.BeginInvoke(null, null)));

                // A call with neither a session nor a login is refused.
                ClientSecurityContext.Current = null;
                Assert.ThrowsAny<Exception>(() => system.DoAdminWork("anonymous message"));

                Assert.Equal(0, server.PressEnter());
            }
        }
    }
}
