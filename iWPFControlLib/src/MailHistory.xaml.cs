/*
 * Shows the sent-mail log from sentMails.ini beside the executable. LoadSentMails parses each
 * pipe-delimited line into a sentMailList, and FillSentMailList lists the entries newest first.
 * Selecting an entry shows its details and attached image. The search box filters by receiver into
 * a second list, but details are always read from the full list, using MailID as the index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace iWPFControlLib
{
    public partial class MailHistory : Window
    {
        private string _appStartPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        private List<sentMailList> _sentMailList = new List<sentMailList>();
        /// <summary>
        /// Holds only the search matches; their list items point back into _sentMailList through
        /// their MailID tags.
        /// </summary>
        private List<sentMailList> _filteredResults = new List<sentMailList>();

        public MailHistory()
        {
            InitializeComponent();
        }

        private void LoadSentMails(object sender, RoutedEventArgs e)
        {
            StreamReader reader = null;
            try
            {
                // Read as ISO-8859-9, so accented characters survive only if the file was written
                // in that code page.
                reader = new StreamReader(_appStartPath + "\\sentMails.ini", Encoding.GetEncoding("iso-8859-9"));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split('|');
                    sentMailList mail = new sentMailList();
                    // Six fields are expected: id|receiver|date|subject|content|attachment path. A
                    // non-numeric id or a short line throws, and the catch closes the window.
                    mail.MailID = int.Parse(parts[0]);
                    mail.ReceiverMail = parts[1];
                    mail.SentDate = parts[2];
                    mail.MailSubject = parts[3];
                    mail.MailContent = parts[4];
                    mail.AttachmentPath = parts[5];
                    _sentMailList.Add(mail);
                }
                reader.Close();
                reader.Dispose();
                FillSentMailList(_sentMailList);
            }
            catch
            {
                MessageBox.Show("Gönderilen mail listesi alınırken hata oluştu", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                try
                {
                    // reader is still null when opening the file failed, and the inner catch
                    // absorbs the resulting exception.
                    Close();
                    reader.Close();
                    reader.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        private void FillSentMailList(List<sentMailList> fResult)
        {
            sentMList.Items.Clear();
            if (fResult.Count < 1)
            {
                return;
            }
            // Walks backwards, so the file's last line is shown first.
            for (int i = fResult.Count - 1; i >= 0; i--)
            {
                ListViewItem item = new ListViewItem();
                TextBlock text = new TextBlock();
                text.Text = string.Concat(
                    fResult[i].ReceiverMail, Environment.NewLine,
                    "Tarih: ", fResult[i].SentDate, Environment.NewLine,
                    "Başlık: ", fResult[i].MailSubject);
                item.Content = text;
                // The tag carries MailID, which readMailInfo uses directly as a list index.
                item.Tag = fResult[i].MailID;
                sentMList.Items.Add(item);
            }
        }

        private void readMailInfo(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null || sentMList.SelectedItem == null)
            {
                return;
            }
            if ((int)(sentMList.SelectedItem as ListViewItem).Tag < 0)
            {
                return;
            }
            // MailID must equal the entry's zero-based line position. With three lines, the last
            // one needs MailID 2; otherwise a different entry is shown or indexing fails.
            int index = (int)(sentMList.SelectedItem as ListViewItem).Tag;
            txtAlici.Content = _sentMailList[index].ReceiverMail;
            txtGonderimTarih.Content = _sentMailList[index].SentDate;
            txtBaslik.Content = _sentMailList[index].MailSubject;
            txtIcerik.Text = _sentMailList[index].MailContent.Replace("<br>", Environment.NewLine);
            FillMeUp(_sentMailList[index].AttachmentPath);
        }

        private void FillMeUp(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                ImageBrush brush = new ImageBrush();
                BitmapImage image = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
                brush.ImageSource = image;
                // Sizes the rectangle to the image before filling it. A missing file or a decode
                // error leaves the previous picture in place.
                SentR.Width = image.Width;
                SentR.Height = image.Height;
                SentR.Fill = brush;
            }
            catch (Exception)
            {
            }
        }

        private void SearchSentMails(object sender, KeyEventArgs e)
        {
            _filteredResults.Clear();
            sentMList.UnselectAll();
            string searchText;
            // An empty or blank box gives an empty searchText, which every Contains call matches,
            // so the full list comes back.
            if (searchBox.Text == null || searchBox.Text.Trim().Length < 1)
            {
                searchText = "";
            }
            else
            {
                searchText = searchBox.Text.Trim();
            }
            for (int i = 0; i < _sentMailList.Count; i++)
            {
                if (_sentMailList[i].ReceiverMail.Contains(searchText))
                {
                    _filteredResults.Add(_sentMailList[i]);
                }
            }
            FillSentMailList(_filteredResults);
        }
    }
}
