using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LockService.Tests
{
    /// <summary>
    /// Runs each test in a new working directory, where card 12345 lies on the encoder at COM1.
    /// </summary>
    public abstract class Desk : IDisposable
    {
        private readonly string previousDirectory = Environment.CurrentDirectory;

        protected Desk()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText("COM1.card", "12345\n");
        }

        public void Dispose()
        {
            var directory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(directory, true);
        }

        protected static string ExeDirectory => Path.GetDirectoryName(typeof(BookingController).Assembly.Location);

        /// <summary>
        /// Runs the program's entry point as Mono starts it and returns the text of each box it
        /// shows, closing each box from this thread as it appears.
        /// </summary>
        protected static List<string> Run(params string[] args)
        {
            var texts = new List<string>();
            var closed = new HashSet<Form>();
            var main = new Thread(() => typeof(BookingController).Assembly.EntryPoint.Invoke(null, new object[] { args }));
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            while (!main.Join(50))
            {
                Form[] open;
                try { open = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                foreach (var box in open.Where(form => form.IsHandleCreated && form.Visible && closed.Add(form)))
                {
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Invoke(new Action(box.Close));
                }
            }
            return texts;
        }

        /// <summary>The values written on the card at COM1, by name.</summary>
        protected static Dictionary<string, string> Card()
        {
            return File.ReadAllLines("COM1.card").Skip(1).Select(line => line.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        }

        protected static DateTime OutTime(Dictionary<string, string> card)
        {
            return DateTime.ParseExact(card["SDOut"] + " " + card["STOut"], "yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
