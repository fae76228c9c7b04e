/*
 * A Windows Forms tool that previews and renames groups of seven bitmap files sharing one number N
 * in a chosen folder. getnums scans the folder for 00000007_*.bmp and lists each suffix. Selecting
 * an entry sets numericUpDownNum, whose change runs updatefilenumber; that builds the seven old
 * names and paths, loads the previews, and calls getnewfilename to build the seven target paths
 * from numericUpDownNew. button1_Click then reads those path fields and newfileexisttag, so they
 * must be refreshed before a rename. After a rename it copies and deletes each file, then rescans
 * and selects the next entry.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            // Empty paths make button1_Click fail its existence check until updatefilenumber has
            // found a real folder.
            fulldir1 = fulldir2 = fulldir3 = fulldir4 = fulldir5 = fulldir6 = fulldir7 ="";
        }
        #region
        /// <summary>
        /// Rescan with no preferred entry, so the first list item gets selected.
        /// </summary>
        private void getnums()
        {
            getnums("");
        }
        /// <summary>
        /// setitem is the list text to select after the scan; when it is absent from the list,
        /// index 0 is used.
        /// </summary>
        private void  getnums(string setitem)
        {
             //取主目录下00000007_xxxx.bmp的序号
            try
            {
                string s1 = textBoxMainDir.Text.Trim();
                //判断最后一个字符是否是反斜杠
                string d1 = s1.Substring(s1.Length - 1, 1);
                string s2;
                if (String.Compare(d1, "\\") == 0)
                {
                    s2 = s1.Substring(0, s1.Length - 1);
                }
                else
                {
                    s2 = s1;
                }
                // Only the 00000007 file of each group is listed, so a group shows up whenever
                // that one file exists, even if its other six are missing.
                string[] files = Directory.GetFiles(s2, "00000007_*.bmp");
                listBox1.BeginUpdate();
                listBox1.Items.Clear();
                foreach (string file in files)
                {
                    try
                    {
                        string fn1 = System.IO.Path.GetFileName(file);
                        string fn2 = fn1.Substring(0, fn1.Length - 4);   //去掉最后4字符".bmp"
                        // Example: "00000007_01000.bmp" becomes "00000007_01000", then "01000"; a
                        // name shorter than nine characters after trimming throws and is skipped.
                        string fn3 = fn2.Substring(9, fn2.Length - 9);   //去掉最前面9个字符"00000007_"
                        listBox1.Items.Add(fn3);
                    }
                    catch
                    {

                    }
                }

                // A "0" placeholder keeps the list non-empty so index 0 can always be selected
                // below.
                if (listBox1.Items.Count == 0)
                {
                    listBox1.Items.Add("0");
                }
                // Counted after the placeholder is added, so an empty folder shows 1.
                label5.Text = listBox1.Items.Count.ToString();
                listBox1.EndUpdate();
            }
            catch
            {
                // Any scan failure, such as a missing folder, leaves just the placeholder; label5
                // keeps its old count here.
                listBox1.BeginUpdate();
                listBox1.Items.Clear();
                listBox1.Items.Add("0");
                listBox1.EndUpdate();
            }
            {
                int sel = 0;
                if (setitem.Length >= 0)
                {
                    sel = listBox1.Items.IndexOf(setitem);
                    if (sel < 0)
                    {
                        sel = 0;
                    }
                }
                // Setting the selection raises SelectedIndexChanged, which loads the number and
                // the previews for that entry. A number that is already shown raises no
                // ValueChanged, so the previews and old paths are then loaded here for this folder.
                decimal shown = numericUpDownNum.Value;
                listBox1.SelectedIndex = sel;
                if (numericUpDownNum.Value == shown) { updatefilenumber(); }
                listBox1.Focus();
            }
        }

        /// <summary>
        /// Every name is rebuilt from numericUpDownNew, and the flag is cleared first so it
        /// reflects only this call. Example with 12: the three 00000006 numbers are 34, 35 and 36,
        /// giving "00000006_00034.bmp" and so on, and the rest become "00000007_00012.bmp" through
        /// "00000010_00012.bmp".
        /// </summary>
        private void getnewfilename()    //生成新文件的路径和名字
        {
            newfileexisttag = 0;
            // The "0000" format pads to at least four digits, so above 3333 the tripled value has
            // five digits, e.g. 3334 gives "00000006_010000.bmp".
            newfile1 = "00000006_0" + ((numericUpDownNew.Value * 3-2).ToString("0000")).Trim() + ".bmp";
            newfile2 = "00000006_0" + ((numericUpDownNew.Value * 3-1).ToString("0000")).Trim() + ".bmp";
            newfile3 = "00000006_0" + ((numericUpDownNew.Value * 3).ToString("0000")).Trim() + ".bmp";
            newfile4 = "00000007_0" + ((numericUpDownNew.Value).ToString("0000")).Trim() + ".bmp";
            newfile5 = "00000008_0" + ((numericUpDownNew.Value).ToString("0000")).Trim() + ".bmp";
            newfile6 = "00000009_0" + ((numericUpDownNew.Value).ToString("0000")).Trim() + ".bmp";
            newfile7 = "00000010_0" + ((numericUpDownNew.Value).ToString("0000")).Trim() + ".bmp";
            string s1 = textBoxMainDir.Text.Trim();
            string d1 = s1.Substring(s1.Length - 1, 1);
            // A folder text ending in a backslash is used as is; otherwise one is inserted between
            // the folder and the name.
            if (String.Compare(d1, "\\") == 0)
            {
                newfulldir1 = s1 + newfile1;
                newfulldir2 = s1 + newfile2;
                newfulldir3 = s1 + newfile3;
                newfulldir4 = s1 + newfile4;
                newfulldir5 = s1 + newfile5;
                newfulldir6 = s1 + newfile6;
                newfulldir7 = s1 + newfile7;
            }
            else
            {
                newfulldir1 = s1 + "\\" + newfile1;
                newfulldir2 = s1 + "\\" + newfile2;
                newfulldir3 = s1 + "\\" + newfile3;
                newfulldir4 = s1 + "\\" + newfile4;
                newfulldir5 = s1 + "\\" + newfile5;
                newfulldir6 = s1 + "\\" + newfile6;
                newfulldir7 = s1 + "\\" + newfile7;
            }
            // The log is cleared so it lists only this set of targets.
            richTextBox1.Clear();
            newfileadd(newfulldir1);
            newfileadd(newfulldir2);
            newfileadd(newfulldir3);
            newfileadd(newfulldir4);
            newfileadd(newfulldir5);
            newfileadd(newfulldir6);
            newfileadd(newfulldir7);
        }

        /// <summary>
        /// Logs whether one target exists; a single existing target sets the flag that
        /// button1_Click uses to ask before overwriting.
        /// </summary>
        private void newfileadd(string newfulldir)
        {
            if (File.Exists(newfulldir))
            {
                richTextBox1.AppendText("[newfile] " + newfulldir + " [存在]\n");
                newfileexisttag=1;
            }
            else
            {
                richTextBox1.AppendText("[newfile] " + newfulldir + " [不存在]\n");
            }
        }
        #endregion
        /// <summary>
        /// Builds the old names from numericUpDownNum with the same scheme as getnewfilename,
        /// previews them, and refreshes the targets. It also runs when numericUpDownNew changes, so
        /// previews reload then too.
        /// </summary>
        private void updatefilenumber()   //主要操作函数，更新预览文件名和图片
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;  //鼠标变为沙漏
                labelpic1.Text = "00000006_0" + (numericUpDownNum.Value * 3 - 2).ToString("0000").Trim() + ".bmp";
                labelpic2.Text = "00000006_0" + (numericUpDownNum.Value * 3 - 1).ToString("0000").Trim() + ".bmp";
                labelpic3.Text = "00000006_0" + (numericUpDownNum.Value * 3).ToString("0000").Trim() + ".bmp";
                labelpic4.Text = "00000007_0" + (numericUpDownNum.Value).ToString("0000").Trim() + ".bmp";
                labelpic5.Text = "00000008_0" + (numericUpDownNum.Value).ToString("0000").Trim() + ".bmp";
                labelpic6.Text = "00000009_0" + (numericUpDownNum.Value).ToString("0000").Trim() + ".bmp";
                labelpic7.Text = "00000010_0" + (numericUpDownNum.Value).ToString("0000").Trim() + ".bmp";

                string s1 = textBoxMainDir.Text.Trim();
                // Without an existing folder the old paths are blanked, so a later rename stops at
                // its first existence check.
                if (s1.Length > 0 && Directory.Exists(s1))
                {
                    labelMessage.Text= "Dir: " + s1;
                    //判断最后一个字符是否是反斜杠
                    string d1 = s1.Substring(s1.Length - 1, 1);
                    if (String.Compare(d1, "\\") == 0)
                    {
                        fulldir1 = s1 + labelpic1.Text;
                        fulldir2 = s1 + labelpic2.Text;
                        fulldir3 = s1 + labelpic3.Text;
                        fulldir4 = s1 + labelpic4.Text;
                        fulldir5 = s1 + labelpic5.Text;
                        fulldir6 = s1 + labelpic6.Text;
                        fulldir7 = s1 + labelpic7.Text;
                    }
                    else
                    {
                        fulldir1 = s1 + "\\" + labelpic1.Text;
                        fulldir2 = s1 + "\\" + labelpic2.Text;
                        fulldir3 = s1 + "\\" + labelpic3.Text;
                        fulldir4 = s1 + "\\" + labelpic4.Text;
                        fulldir5 = s1 + "\\" + labelpic5.Text;
                        fulldir6 = s1 + "\\" + labelpic6.Text;
                        fulldir7 = s1 + "\\" + labelpic7.Text;
                    }
                    ShowMyImage(fulldir1, pictureBox1, MyImage1);
                    ShowMyImage(fulldir2, pictureBox2, MyImage2);
                    ShowMyImage(fulldir3, pictureBox3, MyImage3);
                    ShowMyImage(fulldir4, pictureBox4, MyImage4);
                    ShowMyImage(fulldir5, pictureBox5, MyImage5);
                    ShowMyImage(fulldir6, pictureBox6, MyImage6);
                    ShowMyImage(fulldir7, pictureBox7, MyImage7);
                    getnewfilename();
                }
                else
                {
                    labelMessage.Text = "路径不存在：" + s1;
                    fulldir1 = fulldir2 = fulldir3 = fulldir4 = fulldir5 = fulldir6 = fulldir7 = "";
                    richTextBox1.Clear();
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("程序出现异常错误！ " + ex.Message);
            }
            //恢复箭头形状
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Disposes the box's current image first, because a Bitmap built from a path keeps that
        /// file open until disposed. The placeholder is shown when the file is absent, and the
        /// error image when loading throws.
        /// </summary>
        public void ShowMyImage(string fileToDisplay, PictureBox currpictureBox,Bitmap MyImage)
        {
            try
            {
                if (currpictureBox.Image != null)
                {
                    currpictureBox.Image.Dispose();
                }
                if (MyImage != null)
                {
                    MyImage.Dispose();
                }
                currpictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                currpictureBox.Image=global::WindowsFormsApplication1.Properties.Resources.no2;
                if (File.Exists(fileToDisplay)) 
                {
                    MyImage = new System.Drawing.Bitmap(fileToDisplay);
                    currpictureBox.Image = MyImage;
                }
            }
            catch
            {
                currpictureBox.Image = global::WindowsFormsApplication1.Properties.Resources.error1;
            }
        }


        /// <summary>
        /// Releases every preview before renaming, since an open Bitmap would keep its file locked
        /// and make File.Delete fail.
        /// </summary>
        private void resetpictures()
        {
            // Each box is assumed to hold an image here, which the designer defaults and
            // ShowMyImage both supply.
            pictureBox1.Image.Dispose();
            pictureBox2.Image.Dispose();
            pictureBox3.Image.Dispose();
            pictureBox4.Image.Dispose();
            pictureBox5.Image.Dispose();
            pictureBox6.Image.Dispose();
            pictureBox7.Image.Dispose();
            pictureBox1.Image=global::WindowsFormsApplication1.Properties.Resources.no2;
            pictureBox1.Update();
            pictureBox2.Image = global::WindowsFormsApplication1.Properties.Resources.no2;
            pictureBox2.Update();
            pictureBox3.Image = global::WindowsFormsApplication1.Properties.Resources.no2;
            pictureBox3.Update();
            pictureBox4.Image = global::WindowsFormsApplication1.Properties.Resources.no2;
            pictureBox4.Update();
            pictureBox5.Image = global::WindowsFormsApplication1.Properties.Resources.no2;
            pictureBox5.Update();
            pictureBox6.Image = global::WindowsFormsApplication1.Properties.Resources.no2;
            pictureBox6.Update();
            pictureBox7.Image = global::WindowsFormsApplication1.Properties.Resources.no2;
            pictureBox7.Update();
            if (MyImage1 != null) { MyImage1.Dispose(); }
            if (MyImage2 != null) { MyImage2.Dispose(); }
            if (MyImage3 != null) { MyImage3.Dispose(); }
            if (MyImage4 != null) { MyImage4.Dispose(); }
            if (MyImage5 != null) { MyImage5.Dispose(); }
            if (MyImage6 != null) { MyImage6.Dispose(); }
            if (MyImage7 != null) { MyImage7.Dispose(); }
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            // The starting folder is the process working directory, and the scan fills the list
            // and previews.
            textBoxMainDir.Text = Environment.CurrentDirectory;
            folderBrowserDialog1.SelectedPath= Environment.CurrentDirectory;
            newfileexisttag = 0;
            getnums();
        }
        private void numericUpDownNum_ValueChanged(object sender, EventArgs e)
        {
            updatefilenumber();
        }

        private void buttonDir_Click(object sender, EventArgs e)
        {
            DialogResult result = folderBrowserDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                textBoxMainDir.Text = folderBrowserDialog1.SelectedPath;
                getnums();
            }
        }

        /// <summary>
        /// Checks run in order: a positive number, different old and new numbers, all seven old
        /// files present, then the overwrite prompt and a final confirmation. Only after these are
        /// the previews released and the files moved.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (numericUpDownNum.Value <= 0) { return; }
            if (numericUpDownNew.Value == numericUpDownNum.Value)
            {
                MessageBox.Show("失败！，新旧编号一样");
                return;
            }
            //旧文件存在性
            if (!File.Exists(fulldir1))
            {
                MessageBox.Show("失败！，文件：" + fulldir1 + " 不存在！");
                return;
            }
            if (!File.Exists(fulldir2))
            {
                MessageBox.Show("失败！，文件：" + fulldir2 + " 不存在！");
                return;
            }
            if (!File.Exists(fulldir3))
            {
                MessageBox.Show("失败！，文件：" + fulldir3 + " 不存在！");
                return;
            }
            if (!File.Exists(fulldir4))
            {
                MessageBox.Show("失败！，文件：" + fulldir4 + " 不存在！");
                return;
            }
            if (!File.Exists(fulldir5))
            {
                MessageBox.Show("失败！，文件：" + fulldir5 + " 不存在！");
                return;
            }
            if (!File.Exists(fulldir6))
            {
                MessageBox.Show("失败！，文件：" + fulldir6 + " 不存在！");
                return;
            }
            if (!File.Exists(fulldir7))
            {
                MessageBox.Show("失败！，文件：" + fulldir7 + " 不存在！");
                return;
            }
            // Recomputed here so the overwrite flag matches the files on disk at this moment, not
            // at the last preview.
            getnewfilename();
            //检查新文件是否存在
            if (newfileexisttag>0)
            {
                if (MessageBox.Show("有新文件已经存在，确认要覆盖？", "警告",
                   MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
            }

            if (MessageBox.Show("确定开始批量更名？", "警告",
                    MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            resetpictures();
            richTextBox1.AppendText("\n开始改名。。。\n\n");
            //获得选中的后一项目，储存位置
            string nextitem;
            if (listBox1.SelectedIndex >= 0)
            {
                int nextnum = listBox1.SelectedIndex + 1;
                if (nextnum >= listBox1.Items.Count)
                {
                    nextitem = "";
                }
                else
                {
                    nextitem = listBox1.Items[nextnum].ToString();
                }
            }
            else
            {
                nextitem = "";
            }

            // The files are moved one by one; a failure stops the rest, leaving earlier files
            // already moved, and returns without a rescan.
            try
            {
                renametonewfile(fulldir1, newfulldir1, MyImage1);
                renametonewfile(fulldir2, newfulldir2, MyImage2);
                renametonewfile(fulldir3, newfulldir3, MyImage3);
                renametonewfile(fulldir4, newfulldir4, MyImage4);
                renametonewfile(fulldir5, newfulldir5, MyImage5);
                renametonewfile(fulldir6, newfulldir6, MyImage6);
                renametonewfile(fulldir7, newfulldir7, MyImage7);
            }
            catch
            {
                MessageBox.Show("失败！，改名操作出现异常！！！");
                return;
            }
                MessageBox.Show("批量改名成功！");
                getnums(nextitem);
        }
        /// <summary>
        /// Copy with overwrite, then delete, acts as a move that may replace an existing target.
        /// The rethrow lets button1_Click stop the batch.
        /// </summary>
        private void renametonewfile(string oldfile,string newfile,Bitmap newbmp)
        {
            try
            {
                richTextBox1.AppendText("[复制] " + oldfile + " 到 " + newfile);
                File.Copy(oldfile, newfile,true);
                richTextBox1.AppendText(" 成功.\n");
                richTextBox1.AppendText("[删除] " + oldfile);
                File.Delete(oldfile);
                richTextBox1.AppendText(" 成功.\n\n");
            }
            catch
            {
                richTextBox1.AppendText("\n[改名出错！] "+ oldfile+ " 到 "+newfile+ "\n\n");
                throw;
            }

        }

        private void numericUpDownNew_ValueChanged(object sender, EventArgs e)
        {
            updatefilenumber();
        }

        private void buttonView_Click(object sender, EventArgs e)
        {
            getnums();
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Parses the entry text, e.g. "01000" to 1000; a non-numeric entry is ignored. A changed
        /// value then raises numericUpDownNum_ValueChanged.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex >= 0)
            {
                try
                {
                    numericUpDownNum.Value = Convert.ToInt32(listBox1.SelectedItem.ToString());
                    numericUpDownNum.Update();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Text under three characters after trimming, such as "" or "C:", is replaced by the
        /// working directory before the rescan.
        /// </summary>
        private void textBoxMainDir_Validated(object sender, EventArgs e)
        {
             if (textBoxMainDir.Text.Trim().Length < 3)
            {
                textBoxMainDir.Text = Environment.CurrentDirectory;
            }
            getnums();
        }

        private void textBoxMainDir_DoubleClick(object sender, EventArgs e)
        {
            textBoxMainDir.SelectAll();
        }

        private void labelpic1_DoubleClick(object sender, EventArgs e)
        {
         
        }
    }
}
