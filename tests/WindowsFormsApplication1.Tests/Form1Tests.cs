using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class Form1Tests
    {
        static string[] PreviewNames(FormSession session)
        {
            return Enumerable.Range(1, 7).Select(i => session.Get<Label>("labelpic" + i).Text).ToArray();
        }

        static string[] Entries(FormSession session)
        {
            return session.Get<ListBox>("listBox1").Items.Cast<string>().OrderBy(item => item).ToArray();
        }

        [Fact]
        public void StartListsTheSetsOfTheWorkingFolderAndPreviewsOne()
        {
            using (var session = new FormSession(5, 6))
            {
                Assert.Equal(session.Dir, session.Get<TextBox>("textBoxMainDir").Text);
                Assert.Equal(new[] { "00005", "00006" }, Entries(session));
                Assert.Equal("2", session.Get<Label>("label5").Text);
                int shown = int.Parse((string)session.Get<ListBox>("listBox1").SelectedItem);
                Assert.Equal(FormSession.SetFiles(shown), PreviewNames(session));
                Assert.Empty(session.Messages);
            }
        }
    }
}
