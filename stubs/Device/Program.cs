// Stand-in for the phone (the device stand-in): sets what the app needs from the environment,
// starts the app, prints the screen after the start and after every input line, reads the input.
using System;
using System.IO;

namespace Device
{
    public static class Program
    {
        private const string Help = @"tap TEXT | type FIELD = TEXT | pick FIELD = ITEM | check LABEL | uncheck LABEL | back | answer BUTTON
refresh | push {json} | token TOKEN | network off | network on | navigate URL | window URL | storage KEY = VALUE | help | quit";

        public static void Main(string[] args)
        {
            // The app's data folder stays from one start to the next, as a phone keeps it.
            Default("MILATOR_DATA", Path.Combine(Path.GetTempPath(), "milator-device"));
            Default("AWS_ENDPOINT_URL_SNS", "http://127.0.0.1:5210/sns");
            Screen.Start();
            Console.WriteLine(Screen.Render());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                int space = line.IndexOf(' ');
                string command = space < 0 ? line : line.Substring(0, space);
                string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                int eq = rest.IndexOf(" = ");
                string left = eq < 0 ? rest : rest.Substring(0, eq).Trim();
                string right = eq < 0 ? "" : rest.Substring(eq + 3);
                try
                {
                    switch (command.ToLowerInvariant())
                    {
                        case "": continue;
                        case "quit": return;
                        case "help": Console.WriteLine(Help); continue;
                        case "tap": Screen.Tap(rest); break;
                        case "type": Screen.Type(left, right); break;
                        case "pick": Screen.Pick(left, right); break;
                        case "check": Screen.Check(rest); break;
                        case "uncheck": Screen.Check(rest, false); break;
                        case "back": Screen.Back(); break;
                        case "answer": Screen.Answer(rest); break;
                        case "refresh": Screen.Refresh(); break;
                        case "push": Screen.Push(rest); break;
                        case "token": Screen.NewToken(rest); break;
                        case "network" when rest == "off" || rest == "on": Screen.Network(rest == "on"); break;
                        case "navigate": Screen.Navigate(rest); break;
                        case "window": Screen.OpenWindow(rest); break;
                        case "storage": Screen.SetLocalStorage(left, right); break;
                        default: Console.WriteLine("? " + Help); continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                Console.WriteLine(Screen.Render());
            }
        }

        private static void Default(string name, string value)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
            {
                Environment.SetEnvironmentVariable(name, value);
            }
        }
    }
}
