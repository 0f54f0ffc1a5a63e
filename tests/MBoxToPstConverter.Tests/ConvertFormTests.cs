using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MBoxToPstConverter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MBoxToPstConverter.Tests
{
    /// <summary>
    /// Each job through ConvertForm, started by Program.Main as the README's start command starts it.
    /// </summary>
    public class ConvertFormTests : IDisposable
    {
        private const string Done = "Required File(s) successfully created.";
        private const string Mbox = "From alice@example.com Mon Dec  7 10:00:00 2026\n"
            + "From: Alice <alice@example.com>\nTo: Bob <bob@example.com>\nSubject: Plain news about the quarterly numbers\n"
            + "Date: Mon, 07 Dec 2026 10:00:00 +0000\n\nHello Bob,\n>From the desk of Alice\n\n"
            + "From bob@example.com Mon Dec  7 11:00:00 2026\n"
            + "From: Bob <bob@example.com>\nTo: Alice <alice@example.com>\nSubject: Html/notes\nMIME-Version: 1.0\n"
            + "Content-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\nContent-Type: text/html\n\n<p>Hi <b>Alice</b></p>\n"
            + "--b1\nContent-Type: text/plain\nContent-Disposition: attachment; filename=\"notes.txt\"\n\nattached notes\n--b1--\n";

        private readonly string dir = Path.Combine(Path.GetTempPath(), "mbox-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string output;

        public ConvertFormTests()
        {
            output = Path.Combine(dir, "out");
            Directory.CreateDirectory(output);
            Program.isFolderType = false;
            Program.FolderPATH = string.Empty;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static T Get<T>(ConvertForm form, string name)
        {
            return (T)typeof(ConvertForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Set(ConvertForm form, string name, object value)
        {
            typeof(ConvertForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
        }

        /// <summary>
        /// Starts the program on args and hands its window to drive once it is shown; closes it after.
        /// </summary>
        private static void Start(string[] args, Action<ConvertForm> drive)
        {
            Exception failure = null;
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                Application.Idle -= idle;
                ConvertForm form = Application.OpenForms.OfType<ConvertForm>().First();
                try
                {
                    drive(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                form.Close();
            };
            Application.Idle += idle;
            Program.Main(args);
            if (failure != null)
            {
                throw new Exception("The test failed inside the window", failure);
            }
        }

        private static void Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!until())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private static Form MessageBoxForm()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is ConvertForm));
        }

        /// <summary>
        /// Picks option, sets the output that Browse would set, clicks Convert Now and waits for the end
        /// message box; gives every status text shown on the way and the message box's text.
        /// </summary>
        private static List<string> Convert(ConvertForm form, string option, string outputLocation)
        {
            Set(form, "OutputLocation", outputLocation);
            Set(form, "OutputLocationLogs", Directory.Exists(outputLocation) ? outputLocation : Path.GetDirectoryName(outputLocation));
            List<string> statuses = new List<string>();
            TextBox status = Get<TextBox>(form, "lblTotalMails");
            status.TextChanged += (sender, e) => statuses.Add(status.Text);
            Get<RadioButton>(form, option).PerformClick();
            Get<Button>(form, "btnConvertNow").PerformClick();
            Pump(() => MessageBoxForm() != null);
            Form box = MessageBoxForm();
            statuses.Add(MessageText(box));
            box.Invoke((Action)box.Close);
            Pump(() => status.Text == Done);
            return statuses;
        }

        private static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        [Fact]
        public void ExtractEmlFromFolderPutsEveryMessageOfAnMboxInOneFolderNamedFromTheSubject()
        {
            Write(Path.Combine("in", "sub", "inbox.mbox"), Mbox);
            Start(new[] { Path.Combine(dir, "in") }, form => Convert(form, "rdEML", output));
            string[] files = Directory.GetFiles(Path.Combine(output, "sub", "inbox.mbox")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "Htmlnotes_1.eml", "Plain news about the quarterly_0.eml" }, files);
        }
    }
}
