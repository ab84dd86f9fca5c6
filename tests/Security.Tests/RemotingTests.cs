using System;
using System.IO;
using System.Runtime.Remoting;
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
                RemotingConfiguration.Configure(Path.Combine(Program.Root, "003_WebCl", "src", "RemotingExample", "WebCl", "Web.config"));
                var system = new SomeSystem();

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
                Assert.ThrowsAny<Exception>(() => system.GetUserData());

                new ClientSecurityContext("admin", "wrong");
                Assert.ThrowsAny<Exception>(() => system.GetUserData());
                new ClientSecurityContext("nobody", "admin123");
                Assert.ThrowsAny<Exception>(() => system.GetUserData());

                var guest = new ClientSecurityContext("guest", "guest123");
                system.GetUserData();
                Assert.True(guest.User.IsInRole("user"));
                Assert.False(guest.User.IsInRole("admin"));

                Assert.Equal(0, server.PressEnter());
            }
        }
    }
}
