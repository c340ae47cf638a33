using System;
using Device;
using Xunit;

namespace MilaTor.Tests
{
    [Collection("server")]
    public class StartTests
    {
        public StartTests(ServerFixture fixture) { }

        [Fact]
        public void Start_shows_the_login_page()
        {
            string[] screen = Screen.Render().Split(Environment.NewLine);
            Assert.Equal("== Login ==", screen[0]);
            Assert.Contains("Username: []", screen);
            Assert.Contains("Password: []", screen);
            Assert.Contains("[ SIGN IN ]", screen);
        }
    }
}
