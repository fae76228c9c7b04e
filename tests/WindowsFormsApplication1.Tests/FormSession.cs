using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// A folder of sets made for one test and made the working folder, with Form1 shown on it as
    /// the program starts it. Dialogs are answered with the button texts given to Answer, in turn,
    /// and the text of each message box is kept in Messages, with the log as it stood when the last
    /// one showed in LogAtLastMessage.
    /// </summary>
    sealed class FormSession : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sets-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Messages = new List<string>();
        public string[] LogAtLastMessage;
        public readonly Form1 Form;
        readonly Queue<string> answers = new Queue<string>();
        readonly Timer timer = new Timer { Interval = 50 };
        readonly string workingFolder = Environment.CurrentDirectory;

        public FormSession(params int[] sets)
        {
            Directory.CreateDirectory(Dir);
            foreach (int n in sets)
            {
                foreach (string name in SetFiles(n))
                {
                    MakeBmp(name, n);
                }
            }
            Environment.CurrentDirectory = Dir;
            timer.Tick += AnswerDialogs;
            timer.Start();
            Form = new Form1();
            Form.Show();
            Application.DoEvents();
        }

        /// <summary>The seven file names of set n.</summary>
        public static string[] SetFiles(int n)
        {
            return new[] { "00000006_0" + (3 * n - 2).ToString("0000") + ".bmp", "00000006_0" + (3 * n - 1).ToString("0000") + ".bmp",
                "00000006_0" + (3 * n).ToString("0000") + ".bmp", "00000007_0" + n.ToString("0000") + ".bmp",
                "00000008_0" + n.ToString("0000") + ".bmp", "00000009_0" + n.ToString("0000") + ".bmp",
                "00000010_0" + n.ToString("0000") + ".bmp" };
        }

        public void MakeBmp(string name, int width)
        {
            using (var bitmap = new Bitmap(width, 1))
            {
                bitmap.Save(Path.Combine(Dir, name), ImageFormat.Bmp);
            }
        }

        /// <summary>The path as the form joins it.</summary>
        public string PathOf(string name)
        {
            return Dir + "\\" + name;
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true)[0];
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Application.DoEvents();
        }

        public void Answer(params string[] buttons)
        {
            foreach (string button in buttons)
            {
                answers.Enqueue(button);
            }
        }

        public string[] Log()
        {
            return Get<RichTextBox>("richTextBox1").Text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                // Mono's message box draws its text itself and keeps it in this field.
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(dialog));
                    LogAtLastMessage = Log();
                }
                string answer = answers.Count > 0 ? answers.Dequeue() : null;
                Button button = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text == answer);
                if (button != null)
                {
                    button.PerformClick();
                }
                else
                {
                    dialog.Close();
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            Form.Close();
            Environment.CurrentDirectory = workingFolder;
            Directory.Delete(Dir, true);
        }
    }
}
