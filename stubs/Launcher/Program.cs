// Plays the phone: launches the app's main activity on the stand-in device and drives it from the terminal, one
// command a line; after each command the main loop settles and the screen is printed again.
using System;
using System.Globalization;
using System.Linq;
using Headless;

namespace Launcher
{
    static class Program
    {
        const string Help = "commands: tap TEXT | type FIELD TEXT | pick PICKER ITEM | toggle TEXT | date FIELD yyyy-MM-dd | time FIELD HH:mm | answer BUTTON | back | up | menu | scroll | refresh | screen | launch | notifications | open N | push JSON | newtoken | boot | rotate | quit\n"
                            + "(a FIELD, PICKER or TEXT with spaces goes in double quotes; \\n at the end of typed text presses Enter)";

        static int Main()
        {
            Phone.Launch(typeof(DalviTec.App).Assembly);
            Print();
            string line;
            while (!Phone.ProcessEnded && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                var words = Split(line);
                var command = words[0].ToLowerInvariant();
                try
                {
                    switch (command)
                    {
                        case "quit":
                            return 0;
                        case "tap":
                            Screen.Tap(Rest(line, 1));
                            break;
                        case "type":
                            Screen.Type(words[1], Rest(line, 2).Replace("\\n", "\n"));
                            break;
                        case "pick":
                            Screen.Pick(words[1], Rest(line, 2));
                            break;
                        case "toggle":
                            Screen.Toggle(Rest(line, 1));
                            break;
                        case "date":
                            Screen.Date(words[1], DateTime.ParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture));
                            break;
                        case "time":
                            Screen.Time(words[1], TimeSpan.Parse(words[2], CultureInfo.InvariantCulture));
                            break;
                        case "answer":
                            Screen.Answer(Rest(line, 1));
                            break;
                        case "back":
                            Screen.Back();
                            break;
                        case "up":
                            Screen.Up();
                            break;
                        case "menu":
                            Screen.Menu();
                            break;
                        case "scroll":
                            Screen.Scroll();
                            break;
                        case "refresh":
                            Screen.Refresh();
                            break;
                        case "screen":
                            break;
                        case "launch":
                            Phone.Launch(typeof(DalviTec.App).Assembly);
                            break;
                        case "notifications":
                            Notifications();
                            continue;
                        case "open":
                            var shade = Phone.Notifications;
                            var n = int.Parse(words[1]);
                            if (n < 1 || n > shade.Length) throw new ScreenException("no notification " + n);
                            Phone.OpenNotification(shade[n - 1]);
                            break;
                        case "push":
                            Phone.Push(Rest(line, 1));
                            break;
                        case "newtoken":
                            Phone.NewToken();
                            break;
                        case "boot":
                            Phone.Boot();
                            break;
                        case "rotate":
                            Phone.Rotate();
                            break;
                        default:
                            Console.WriteLine(Help);
                            continue;
                    }
                }
                catch (ScreenException e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Console.WriteLine("! " + e.Message);
                    Console.WriteLine(Help);
                    continue;
                }
                Phone.RunUntilIdle();
                Print();
            }
            if (Phone.ProcessEnded)
            {
                Console.WriteLine("(the app's process ended)");
            }
            return 0;
        }

        static void Print()
        {
            Console.Write(Screen.Render());
            foreach (var uri in Phone.Opened.Skip(opened))
            {
                Console.WriteLine("(opened " + uri + ")");
            }
            opened = Phone.Opened.Count;
            Console.WriteLine();
        }

        static int opened;

        static void Notifications()
        {
            var shade = Phone.Notifications;
            if (shade.Length == 0) Console.WriteLine("(no notifications)");
            for (int i = 0; i < shade.Length; i++)
            {
                var extras = shade[i].Notification.Extras;
                Console.WriteLine((i + 1) + ". " + extras.GetCharSequence("android.title") + ": " + extras.GetCharSequence("android.text"));
                foreach (var more in shade[i].Notification.Lines) Console.WriteLine("     " + more);
            }
            Console.WriteLine();
        }

        /// <summary>Words of the line; double quotes group words.</summary>
        static string[] Split(string line)
        {
            var words = new System.Collections.Generic.List<string>();
            int i = 0;
            while (i < line.Length)
            {
                while (i < line.Length && line[i] == ' ') i++;
                if (i >= line.Length) break;
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    words.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int end = line.IndexOf(' ', i);
                    if (end < 0) end = line.Length;
                    words.Add(line.Substring(i, end - i));
                    i = end;
                }
            }
            return words.ToArray();
        }

        /// <summary>The line after its first n words (quotes around a single remaining word dropped).</summary>
        static string Rest(string line, int n)
        {
            var words = Split(line);
            if (words.Length <= n) throw new ArgumentException("missing text");
            int at = 0;
            for (int k = 0; k < n; k++)
            {
                while (line[at] == ' ') at++;
                at = line[at] == '"' ? line.IndexOf('"', at + 1) + 1 : (line.IndexOf(' ', at) < 0 ? line.Length : line.IndexOf(' ', at));
            }
            var rest = line.Substring(at).Trim();
            return rest.Length > 1 && rest[0] == '"' && rest[rest.Length - 1] == '"' && rest.IndexOf('"', 1) == rest.Length - 1 ? rest.Substring(1, rest.Length - 2) : rest;
        }
    }
}
