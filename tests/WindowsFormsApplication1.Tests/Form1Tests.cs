/*
 * Drives Form1 through FormSession, which builds a temporary folder of numbered bitmap sets, makes
 * it the working folder and shows the form on it. Each test finds controls by name, clicks
 * buttons, and moves focus with Application.DoEvents so Leave and selection handlers run before
 * the asserts. Message boxes are answered from a queue that Answer fills before the click that
 * raises them, and their texts are checked in the order they appeared. A set n has seven files;
 * for n = 5 they are 00000006_00013 to 00000006_00015, then 00000007_00005 to 00000010_00005, each
 * ending in .bmp.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Reads labelpic1 to labelpic7 in order; the tests expect these texts to equal SetFiles of
        /// the shown number, in the same order.
        /// </summary>
        static string[] PreviewNames(FormSession session)
        {
            return Enumerable.Range(1, 7).Select(i => session.Get<Label>("labelpic" + i).Text).ToArray();
        }

        /// <summary>
        /// Sorts the entries so the asserts don't depend on the order in which the form adds them.
        /// </summary>
        static string[] Entries(FormSession session)
        {
            return session.Get<ListBox>("listBox1").Items.Cast<string>().OrderBy(item => item).ToArray();
        }

        [Fact]
        public void StartListsTheSetsOfTheWorkingFolderAndPreviewsOne()
        {
            // Sets 5 and 6 give two entries, so both the count and a change of selection can be
            // checked.
            using (var session = new FormSession(5, 6))
            {
                Assert.Equal(session.Dir, session.Get<TextBox>("textBoxMainDir").Text);
                Assert.Equal(new[] { "00005", "00006" }, Entries(session));
                // label5 holds the entry count as text.
                Assert.Equal("2", session.Get<Label>("label5").Text);
                // Which entry starts selected isn't fixed here, so the preview is checked against
                // whatever number is selected.
                int shown = int.Parse((string)session.Get<ListBox>("listBox1").SelectedItem);
                Assert.Equal(FormSession.SetFiles(shown), PreviewNames(session));
                // Start-up must raise no message box.
                Assert.Empty(session.Messages);
            }
        }

        [Fact]
        public void RefreshListsOnlySetsWithTheir00000007File()
        {
            using (var session = new FormSession(5))
            {
                // Sets 7 and 9 are added after the form has started, so only the refresh click can
                // list them.
                foreach (string name in FormSession.SetFiles(7).Concat(FormSession.SetFiles(9)))
                {
                    session.MakeBmp(name, 1);
                }
                // Removing only the 00000007 file of set 9 drops that set from the list while its
                // six other files remain, so listing depends on that one file.
                File.Delete(Path.Combine(session.Dir, "00000007_00009.bmp"));
                session.Click("buttonView");
                Assert.Equal(new[] { "00005", "00007" }, Entries(session));
                Assert.Equal("2", session.Get<Label>("label5").Text);
            }
        }

        [Fact]
        public void MissingFolderOrOneWithoutSetsListsZero()
        {
            using (var session = new FormSession(5, 6))
            {
                string missing = Path.Combine(session.Dir, "missing");
                session.Get<TextBox>("textBoxMainDir").Text = missing;
                session.Click("buttonView");
                // A missing folder leaves a single "0" entry rather than an empty list, and writes
                // nothing to the log.
                Assert.Equal(new[] { "0" }, Entries(session));
                Assert.Equal("路径不存在：" + missing, session.Get<Label>("labelMessage").Text);
                Assert.Empty(session.Log());
                string empty = Directory.CreateDirectory(Path.Combine(session.Dir, "empty")).FullName;
                session.Get<TextBox>("textBoxMainDir").Text = empty;
                session.Click("buttonView");
                Assert.Equal(new[] { "0" }, Entries(session));
                // The same single "0" entry makes label5 read 1 here, so the count follows the
                // list's items rather than the sets found.
                Assert.Equal("1", session.Get<Label>("label5").Text);
            }
        }

        [Fact]
        public void LeavingTheFolderBoxListsItsFolderAndShortTextFallsBackToTheWorkingFolder()
        {
            using (var session = new FormSession(5))
            {
                string other = Directory.CreateDirectory(Path.Combine(session.Dir, "other")).FullName;
                File.Copy(Path.Combine(session.Dir, "00000007_00005.bmp"), Path.Combine(other, "00000007_00006.bmp"));
                TextBox box = session.Get<TextBox>("textBoxMainDir");
                box.Focus();
                box.Text = other;
                session.Get<Button>("buttonView").Focus();
                // Moving focus to the button raises the text box's Leave event, and DoEvents lets
                // the form handle it before the list is read.
                Application.DoEvents();
                Assert.Equal(new[] { "00006" }, Entries(session));
                box.Focus();
                // Short text doesn't stay in the box: it is replaced by the working folder, which
                // FormSession set to session.Dir.
                box.Text = "ab";
                session.Get<Button>("buttonView").Focus();
                Application.DoEvents();
                Assert.Equal(session.Dir, box.Text);
                Assert.Equal(new[] { "00005" }, Entries(session));
                // A folder whose first number is the one already shown.
                string same = Directory.CreateDirectory(Path.Combine(session.Dir, "same")).FullName;
                File.Copy(Path.Combine(session.Dir, "00000007_00005.bmp"), Path.Combine(same, "00000007_00005.bmp"));
                box.Focus();
                box.Text = same;
                session.Get<Button>("buttonView").Focus();
                Application.DoEvents();
                // labelMessage must still switch to the new folder even though the selected entry
                // reads 00005 both before and after.
                Assert.Equal("Dir: " + same, session.Get<Label>("labelMessage").Text);
            }
        }

        [Fact]
        public void SelectingAnEntryPreviewsItsSet()
        {
            using (var session = new FormSession(5, 6))
            {
                ListBox list = session.Get<ListBox>("listBox1");
                // With two entries, 1 minus the index flips the selection, 0 to 1 or 1 to 0, so it
                // always changes and the handler runs.
                list.SelectedIndex = 1 - list.SelectedIndex;
                int shown = int.Parse((string)list.SelectedItem);
                Assert.Equal(FormSession.SetFiles(shown), PreviewNames(session));
                Assert.Equal("Dir: " + session.Dir, session.Get<Label>("labelMessage").Text);
                // After the switch the log holds seven lines, as many as a set has files.
                Assert.Equal(7, session.Log().Length);
            }
        }

        [Fact]
        public void ShowMyImageShowsTheFileOrNo2WhenMissingOrError1WhenUnreadable()
        {
            using (var session = new FormSession())
            {
                var resources = new ResourceManager("WindowsFormsApplication1.Properties.Resources", typeof(Form1).Assembly);
                PictureBox box = session.Get<PictureBox>("pictureBox1");
                session.MakeBmp("own.bmp", 3);
                File.WriteAllText(Path.Combine(session.Dir, "bad.bmp"), "not a bitmap");
                session.Form.ShowMyImage(Path.Combine(session.Dir, "own.bmp"), box, null);
                // A 3-by-1 bitmap shows at its own size, which proves the file itself was loaded.
                Assert.Equal(new Size(3, 1), box.Image.Size);
                session.Form.ShowMyImage(Path.Combine(session.Dir, "none.bmp"), box, null);
                // A missing file shows the no2 resource image; images are compared by size only,
                // since the Bitmap objects are different instances.
                Assert.Equal(((Bitmap)resources.GetObject("no2")).Size, box.Image.Size);
                session.Form.ShowMyImage(Path.Combine(session.Dir, "bad.bmp"), box, null);
                // Text saved under a .bmp name fails to load and shows the error1 resource
                // instead.
                Assert.Equal(((Bitmap)resources.GetObject("error1")).Size, box.Image.Size);
            }
        }

        [Fact]
        public void NewNumberLogsWhetherEachTargetFileExists()
        {
            using (var session = new FormSession(5))
            {
                session.MakeBmp("00000006_00019.bmp", 1);
                session.MakeBmp("00000010_00007.bmp", 1);
                session.Get<NumericUpDown>("numericUpDownNew").Value = 7;
                // Setting the new number to 7 leaves exactly one log line per target file of set
                // 7, in SetFiles order. Set 7's first file is 00000006_00019, because 3 × 7 − 2 =
                // 19, so that file and 00000010_00007 are marked as existing and the other five
                // are not.
                Assert.Equal(FormSession.SetFiles(7).Select(name => "[newfile] " + session.PathOf(name)
                    + (name == "00000006_00019.bmp" || name == "00000010_00007.bmp" ? " [存在]" : " [不存在]")), session.Log());
            }
        }

        [Fact]
        public void RenameMovesTheShownSetToTheNewNumberAndSelectsTheNextEntry()
        {
            using (var session = new FormSession(5, 6))
            {
                ListBox list = session.Get<ListBox>("listBox1");
                // The first entry is the set renamed here, and the second is expected to be
                // selected afterwards.
                string next = (string)list.Items[1];
                int old = int.Parse((string)list.Items[0]);
                session.MakeBmp("00000008_00008.bmp", 1);
                // Index 4 is the 00000008 file of the old set; its bytes show later that the
                // existing 00000008_00008 was overwritten rather than kept.
                byte[] moved = File.ReadAllBytes(Path.Combine(session.Dir, FormSession.SetFiles(old)[4]));
                session.Get<NumericUpDown>("numericUpDownNew").Value = 8;
                // Answers in turn: overwrite the existing target, confirm the rename, dismiss the
                // success box.
                session.Answer("Yes", "Yes", "OK");
                session.Click("button1");
                Assert.Equal(new[] { "有新文件已经存在，确认要覆盖？", "确定开始批量更名？", "批量改名成功！" }, session.Messages);
                Assert.All(FormSession.SetFiles(8), name => Assert.True(File.Exists(Path.Combine(session.Dir, name)), name));
                Assert.All(FormSession.SetFiles(old), name => Assert.False(File.Exists(Path.Combine(session.Dir, name)), name));
                Assert.Equal(moved, File.ReadAllBytes(Path.Combine(session.Dir, "00000008_00008.bmp")));
                // Seven successful delete lines, one per old file, counted in the log as it stood
                // when the success box showed.
                Assert.Equal(7, session.LogAtLastMessage.Count(line => line.StartsWith("[删除] ") && line.EndsWith(" 成功.")));
                Assert.Equal(new[] { "00008", next }.OrderBy(item => item), Entries(session));
                Assert.Equal(next, list.SelectedItem);
            }
        }

        [Fact]
        public void RenameIsRefusedWithNothingRenamed()
        {
            using (var session = new FormSession(5))
            {
                NumericUpDown newNumber = session.Get<NumericUpDown>("numericUpDownNew");
                // A new number equal to the old one is refused with a single message box and
                // nothing renamed.
                newNumber.Value = 5;
                session.Answer("OK");
                session.Click("button1");
                newNumber.Value = 7;
                session.MakeBmp("00000009_00007.bmp", 1);
                // The first click ends at the overwrite question with No; the second answers Yes
                // to it and then No at the confirmation.
                session.Answer("No", "Yes", "No");
                session.Click("button1");
                session.Click("button1");
                // With one source file gone, the third click shows only the missing-file message,
                // and no overwrite question, even though a target still exists.
                File.Delete(Path.Combine(session.Dir, "00000009_00005.bmp"));
                session.Answer("OK");
                session.Click("button1");
                Assert.Equal(new[] { "失败！，新旧编号一样", "有新文件已经存在，确认要覆盖？", "有新文件已经存在，确认要覆盖？", "确定开始批量更名？",
                    "失败！，文件：" + session.PathOf("00000009_00005.bmp") + " 不存在！" }, session.Messages);
                // The folder still holds set 5 minus the deleted file plus the target made above,
                // so none of the refused attempts moved anything.
                Assert.Equal(FormSession.SetFiles(5).Where(name => name != "00000009_00005.bmp").Concat(new[] { "00000009_00007.bmp" }).OrderBy(name => name),
                    Directory.GetFiles(session.Dir).Select(Path.GetFileName).OrderBy(name => name));
            }
        }

        [Fact]
        public void RenameStopsAtTheFirstFileThatFails()
        {
            using (var session = new FormSession(5))
            {
                // A link to nowhere counts as an existing file, but nothing can be copied to it.
                Process.Start("ln", "-s /nonexistent/file " + Path.Combine(session.Dir, "00000009_00007.bmp")).WaitForExit();
                session.Get<NumericUpDown>("numericUpDownNew").Value = 7;
                session.Answer("Yes", "Yes", "OK");
                session.Click("button1");
                Assert.Equal(new[] { "有新文件已经存在，确认要覆盖？", "确定开始批量更名？", "失败！，改名操作出现异常！！！" }, session.Messages);
                Assert.Contains("[改名出错！] " + session.PathOf("00000009_00005.bmp") + " 到 " + session.PathOf("00000009_00007.bmp"), session.LogAtLastMessage);
                // The 00000008 file was moved before the failure, while the failing source and the
                // 00000010 file after it stay in place.
                Assert.True(File.Exists(Path.Combine(session.Dir, "00000008_00007.bmp")));
                Assert.True(File.Exists(Path.Combine(session.Dir, "00000009_00005.bmp")));
                Assert.True(File.Exists(Path.Combine(session.Dir, "00000010_00005.bmp")));
            }
        }

        [Fact]
        public void BrowseOkPutsTheChosenFolderInTheBoxAndRenamesInsideIt()
        {
            using (var session = new FormSession(5))
            {
                TextBox box = session.Get<TextBox>("textBoxMainDir");
                // Text other than the working folder, so the assert below shows that the dialog's
                // OK replaced it.
                box.Text = "elsewhere";
                session.Answer("OK");
                session.Click("buttonDir");
                Assert.Equal(session.Dir, box.Text);
                // A folder chosen in the dialog is listed, and the rename stays inside it.
                string other = Directory.CreateDirectory(Path.Combine(session.Dir, "other")).FullName;
                foreach (string name in FormSession.SetFiles(8))
                {
                    File.Copy(Path.Combine(session.Dir, "00000007_00005.bmp"), Path.Combine(other, name));
                }
                ((FolderBrowserDialog)typeof(Form1).GetField("folderBrowserDialog1", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(session.Form)).SelectedPath = other;
                // The private dialog field was given the other folder above, so the next OK
                // selects it, and set 8 there is renamed to 9.
                session.Get<NumericUpDown>("numericUpDownNew").Value = 9;
                // OK to the folder dialog, Yes to the confirmation, with no overwrite question
                // because no target for 9 exists there, then OK to the success box.
                session.Answer("OK", "Yes", "OK");
                session.Click("buttonDir");
                session.Click("button1");
                Assert.Equal(new[] { "00009" }, Entries(session));
                // Set 5 in the working folder is untouched, so the rename acted only inside the
                // chosen folder.
                Assert.All(FormSession.SetFiles(5), name => Assert.True(File.Exists(Path.Combine(session.Dir, name)), name));
            }
        }
    }
}
