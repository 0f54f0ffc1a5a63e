using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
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
        private const string Plain = "From alice@example.com Mon Dec  7 10:00:00 2026\n"
            + "From: Alice <alice@example.com>\nTo: Bob <bob@example.com>\nSubject: Plain news about the quarterly numbers\n"
            + "Date: Mon, 07 Dec 2026 10:00:00 +0000\n\nHello Bob,\n>From the desk of Alice\n\n";
        private const string Html = "From bob@example.com Mon Dec  7 11:00:00 2026\n"
            + "From: Bob <bob@example.com>\nTo: Alice <alice@example.com>\nSubject: Html/notes\nMIME-Version: 1.0\n"
            + "Content-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\nContent-Type: text/html\n\n<p>Hi <b>Alice</b></p>\n"
            + "--b1\nContent-Type: text/plain\nContent-Disposition: attachment; filename=\"notes.txt\"\n\nattached notes\n--b1--\n\n";
        private const string Mbox = Plain + Html;
        private const string Eml = "Subject: one\n\nbody\n";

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

        /// <summary>
        /// A folder "in" holding an MBox and a subfolder with an MBox and an .eml file.
        /// </summary>
        private string WriteFolder()
        {
            Write(Path.Combine("in", "top.mbox"), Plain);
            Write(Path.Combine("in", "sub", "inbox.mbox"), Mbox);
            Write(Path.Combine("in", "sub", "one.eml"), Eml);
            return Path.Combine(dir, "in");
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
                if (!form.IsDisposed)
                {
                    form.Close();
                }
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
                Thread.Sleep(10);
            }
        }

        private static Form MessageBoxForm()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !(f is ConvertForm));
        }

        /// <summary>
        /// Picks option, sets the output that Browse would set, clicks Convert Now, closes the end message box
        /// and waits for the conversion to end; gives every status text shown on the way and the box's text.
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
            Pump(() => !Get<Thread>(form, "thread1").IsAlive);
            Assert.Equal(Done, status.Text);
            return statuses;
        }

        private static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        /// <summary>
        /// Clicks button and answers the first dialog or message box that it opens.
        /// </summary>
        private static void Answer(Button button, Action<Form> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form modal = MessageBoxForm();
                if (modal != null)
                {
                    timer.Stop();
                    answer(modal);
                }
            };
            timer.Start();
            button.PerformClick();
            timer.Stop();
        }

        private static void Click(Control parent, string text)
        {
            parent.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// The entries of a .pst stand-in archive, message numbers as *.
        /// </summary>
        private static string Tree(string pst)
        {
            using (ZipArchive archive = new ZipArchive(File.OpenRead(pst)))
            {
                return string.Join(" ", archive.Entries.Select(e => Regex.Replace(e.FullName, @"\d+\.eml$", "*")).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        /// <summary>
        /// 13 .eml files in the directory "many": more than half of the 25 taken from one directory.
        /// </summary>
        private string[] WriteMany()
        {
            return Enumerable.Range(0, 13).Select(i => Write(Path.Combine("many", i + ".eml"), Eml)).ToArray();
        }

        private static int Messages(string pst)
        {
            return Tree(pst).Split(' ').Count(entry => entry.EndsWith("*"));
        }

        /// <summary>
        /// Converts WriteMany's files, given as files or as their folder, to a single PST twice in one window;
        /// gives the number of messages in the second PST.
        /// </summary>
        private int ConvertTwice(bool asFolder)
        {
            string[] emls = WriteMany();
            string[] args = asFolder ? new[] { Path.Combine(dir, "many") } : emls;
            string first = Path.Combine(output, "first.pst");
            string second = Path.Combine(output, "second.pst");
            Start(args, form =>
            {
                Convert(form, "rdSingle", first);
                Convert(form, "rdSingle", second);
            });
            return Messages(second);
        }

        [Fact]
        public void StartWithAFolderTakesEveryFileUnderIt()
        {
            string mbox = Write(Path.Combine("in", "sub", "inbox.mbox"), Mbox);
            string eml = Write(Path.Combine("in", "one.eml"), Eml);
            List<string> inputs = null;
            Start(new[] { Path.Combine(dir, "in") + "/" }, form => inputs = form.arr_Selected_Folders_Updated);
            Assert.True(Program.isFolderType);
            Assert.Equal(Path.Combine(dir, "in").Replace("/", "\\"), Program.FolderPATH);
            Assert.Equal(new[] { eml, mbox }.Select(p => p.Replace("/", "\\")).OrderBy(p => p), inputs.OrderBy(p => p));
        }

        [Fact]
        public void BrowseAsksForAPstFileForSinglePstAndForAFolderOtherwise()
        {
            string pst = Path.Combine(output, "all.pst");
            Start(new string[0], form =>
            {
                Get<SaveFileDialog>(form, "saveFileDialog1").FileName = pst;
                Answer(Get<Button>(form, "btnBrowse"), dialog => Click(dialog, "Save"));
                Assert.Equal(pst, Get<TextBox>(form, "txtOutput").Text);
                Assert.Equal(output, Get<string>(form, "OutputLocationLogs"));
                Get<RadioButton>(form, "rdEML").PerformClick();
                Get<FolderBrowserDialog>(form, "folderBrowserDialog1").SelectedPath = dir;
                Answer(Get<Button>(form, "btnBrowse"), dialog => Click(dialog, "OK"));
                Assert.Equal(dir, Get<TextBox>(form, "txtOutput").Text);
                Assert.Equal(dir, Get<string>(form, "OutputLocationLogs"));
            });
        }

        [Fact]
        public void ConvertNowRefusesAMissingOrWrongOutput()
        {
            List<string> messages = new List<string>();
            Start(new string[0], form =>
            {
                foreach (string[] choice in new[] { new[] { "rdSingle", "" }, new[] { "rdSingle", output }, new[] { "rdEML", output + "/all.pst" } })
                {
                    Get<RadioButton>(form, choice[0]).PerformClick();
                    Set(form, "OutputLocation", choice[1]);
                    Set(form, "OutputLocationLogs", output);
                    Answer(Get<Button>(form, "btnConvertNow"), box =>
                    {
                        messages.Add(MessageText(box));
                        box.Close();
                    });
                }
            });
            Assert.Equal(new[] { "Please select output location.", "Please select correct output file.", "Please select correct output location." }, messages);
            Assert.Empty(Directory.GetFiles(output));
        }

        [Fact]
        public void SinglePstFromFilesHasAFolderForEachFile()
        {
            string[] inputs = { Write("inbox.mbox", Mbox), Write("one.eml", Eml) };
            string pst = Path.Combine(output, "all.pst");
            Start(inputs, form => Convert(form, "rdSingle", pst));
            Assert.Equal("inbox.mbox/ inbox.mbox/* inbox.mbox/* one.eml/ one.eml/*", Tree(pst));
            Assert.Equal(13, ConvertTwice(false));
        }

        [Fact]
        public void SinglePstFromAFolderMirrorsItsTreeAndSkipsMsfAndDatFiles()
        {
            string folder = WriteFolder();
            Write(Path.Combine("in", "sub", "inbox.msf"), Plain);
            Write(Path.Combine("in", "sub", "index.dat"), Plain);
            string pst = Path.Combine(output, "all.pst");
            Start(new[] { folder }, form => Convert(form, "rdSingle", pst));
            Assert.Equal("sub/ sub/* sub/inbox.mbox/ sub/inbox.mbox/* sub/inbox.mbox/* top.mbox/ top.mbox/*", Tree(pst));
            Assert.Equal(13, ConvertTwice(true));
        }

        [Fact]
        public void MultiplePstMakesOneForEachMboxAndOneForEachDirectoryOfEmlFiles()
        {
            string folder = WriteFolder();
            Write(Path.Combine("in", "sub", "two.emlx"), "22\nSubject: two\n\nbody two\n<?xml version=\"1.0\"?>\n");
            Start(new[] { folder }, form => Convert(form, "rdMultiple", output));
            string[] trees = Directory.GetFiles(output, "*.pst", SearchOption.AllDirectories)
                .Select(p => Regex.Replace(p.Substring(output.Length + 1) + ": " + Tree(p), "_\\w{3}", "_xxx")).OrderBy(t => t, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "Inbox_xxx.pst: Inbox_xxx/ Inbox_xxx/* Inbox_xxx/*", "Top_xxx.pst: Top_xxx/ Top_xxx/*", "sub/Sub_xxx.pst: Sub/ Sub/* Sub/*" }, trees);

            string many = Path.Combine(dir, "many-out");
            Directory.CreateDirectory(many);
            WriteMany();
            Start(new[] { Path.Combine(dir, "many") }, form => Convert(form, "rdMultiple", many));
            Assert.Equal(13, Messages(Directory.GetFiles(many, "*.pst").Single()));
        }

        [Fact]
        public void ExtractEmlFromFolderPutsEveryMessageOfAnMboxInOneFolderNamedFromTheSubject()
        {
            Write(Path.Combine("in", "sub", "inbox.mbox"), Mbox);
            Start(new[] { Path.Combine(dir, "in") }, form => Convert(form, "rdEML", output));
            string[] files = Directory.GetFiles(Path.Combine(output, "sub", "inbox.mbox")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "Htmlnotes_1.eml", "Plain news about the quarterly_0.eml" }, files);
            Assert.Contains("\nFrom the desk of Alice", File.ReadAllText(Path.Combine(output, "sub", "inbox.mbox", files[1])));
        }

        [Fact]
        public void ExtractEmlxWritesTheByteCountTheMessageAndAPlist()
        {
            Start(new[] { Write("inbox.mbox", Mbox) }, form => Convert(form, "rdEMLx", output));
            byte[] data = File.ReadAllBytes(Path.Combine(output, "inbox.mbox", "Htmlnotes_1.emlx"));
            string text = Encoding.ASCII.GetString(data);
            int start = text.IndexOf('\n') + 1;
            int count = int.Parse(text.Substring(0, start));
            Assert.StartsWith("From: Bob", text.Substring(start));
            Assert.StartsWith("<?xml", text.Substring(start + count));
            Assert.EndsWith("</plist>\n", text);
        }

        [Fact]
        public void ExtractMsgWritesOutlookMessages()
        {
            Start(new[] { Write("inbox.mbox", Mbox) }, form => Convert(form, "rdMSG", output));
            string[] files = Directory.GetFiles(Path.Combine(output, "inbox.mbox")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "Htmlnotes_1.msg", "Plain news about the quarterly_0.msg" }, files);
            byte[] header = File.ReadAllBytes(Path.Combine(output, "inbox.mbox", files[0])).Take(4).ToArray();
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, header);
        }

        [Fact]
        public void ExtractHtmlShowsTheHeadersAndBodyAndSavesAttachmentsOnlyWhenChecked()
        {
            string mbox = Write("inbox.mbox", Plain + Html + Html);
            string pages = Path.Combine(output, "inbox.mbox");
            Start(new[] { mbox }, form => Convert(form, "rdHTML", output));
            string plain = File.ReadAllText(Path.Combine(pages, "Plain news about the quarterly_0.html"));
            Assert.Contains(">Plain news about the quarterly numbers</span>", plain);
            Assert.Contains("&quot;Alice&quot; &lt;alice@example.com&gt;", plain);
            Assert.Contains("Hello Bob,", plain);
            Assert.Contains("<p>Hi <b>Alice</b></p>", File.ReadAllText(Path.Combine(pages, "Htmlnotes_1.html")));
            Assert.Contains("notes_1.txt", File.ReadAllText(Path.Combine(pages, "Htmlnotes_2.html")));
            Assert.Equal("attached notes", File.ReadAllText(Path.Combine(pages, "Attachments", "notes_1.txt")).Trim());
            Assert.Equal(2, Directory.GetFiles(Path.Combine(pages, "Attachments")).Length);

            Directory.Delete(output, true);
            Directory.CreateDirectory(output);
            Start(new[] { mbox }, form =>
            {
                Get<RadioButton>(form, "rdHTML").PerformClick();
                Get<CheckBox>(form, "chkAttachment").Checked = false;
                Convert(form, "rdHTML", output);
            });
            Assert.DoesNotContain("notes.txt", File.ReadAllText(Path.Combine(pages, "Htmlnotes_1.html")));
            Assert.Empty(Directory.GetFiles(Path.Combine(pages, "Attachments")));
        }

        [Fact]
        public void ProgressCountsTheMessagesAndTheLogKeepsAnExceptionAndEnds()
        {
            string[] inputs = { Path.Combine(dir, "missing.mbox"), Write("inbox.mbox", Mbox) };
            List<string> shown = null;
            Start(inputs, form => shown = Convert(form, "rdEML", output));
            Assert.Equal(new[] { "Processing... please wait...", "1 messages processed", "2 messages processed", Done, Program.MESS }, shown.Distinct());
            string log = File.ReadAllText(Directory.GetFiles(output, "LogFile*.txt").Single());
            Assert.StartsWith("Start Logging...", log);
            Assert.Contains("FileNotFoundException", log);
            Assert.EndsWith("End Logs", log);
        }

        [Fact]
        public void ClosingTheWindowEndsTheConversion()
        {
            StringBuilder mbox = new StringBuilder();
            for (int i = 0; i < 3000; i++)
            {
                mbox.Append(Plain);
            }
            Thread worker = null;
            Start(new[] { Write("big.mbox", mbox.ToString()) }, form =>
            {
                Set(form, "OutputLocation", output);
                Set(form, "OutputLocationLogs", output);
                Get<RadioButton>(form, "rdEML").PerformClick();
                Get<Button>(form, "btnConvertNow").PerformClick();
                Pump(() => Get<TextBox>(form, "lblTotalMails").Text.EndsWith("messages processed"));
                worker = Get<Thread>(form, "thread1");
                form.Close();
            });
            bool ended = worker.Join(10000);
            Form box = MessageBoxForm();
            if (box != null)
            {
                box.Invoke((Action)box.Close);
            }
            Assert.True(ended);
            Assert.InRange(Directory.GetFiles(Path.Combine(output, "big.mbox")).Length, 1, 2999);
        }

        [Fact]
        public void ExtractTakesAtMost25EmlFilesFromOneDirectory()
        {
            string[] inputs = Enumerable.Range(0, 26).Select(i => Write(i + ".eml", "Subject: m" + i + "\n\nbody\n")).ToArray();
            Start(inputs, form => Convert(form, "rdEML", output));
            Assert.Equal(25, Directory.GetFiles(output, "*.eml", SearchOption.AllDirectories).Length);
        }
    }
}
