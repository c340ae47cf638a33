using System;
using System.Threading;
using Common.Configuration;
using Device;
using Microsoft.Extensions.DependencyInjection;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Xunit;

namespace MilaTor.Tests
{
    /// <summary>What a person does around each job on the device: signing in and out.</summary>
    internal static class Person
    {
        /// <summary>Types the credentials on the login page and taps SIGN IN; the screen after it.</summary>
        public static string SignIn(string user, string password)
        {
            Screen.Type("Username", user);
            Screen.Type("Password", password);
            Screen.Tap("SIGN IN");
            return Screen.Render();
        }

        public static void Menu(string item)
        {
            Screen.Tap("menu_icon");
            Screen.Tap(item);
        }

        /// <summary>Logs out through the side menu, back to the login page.</summary>
        public static void SignOut()
        {
            Menu("Log Out");
            Assert.StartsWith("== Login ==", Screen.Render());
            SignedOut();
        }

        /// <summary>The token is revoked in the background; the next sign-in waits for it as a person would.</summary>
        public static void SignedOut()
        {
            for (int i = 0; i < 50 && SignedIn(); i++) Thread.Sleep(100);
        }

        static bool SignedIn()
        {
            try { return ConfigurationConstants.DI.GetService<ITokenBuilder>().CurrentUserId != null; }
            catch (Exception) { return false; }
        }
    }
}
