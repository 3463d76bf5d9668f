/*
 * Tests SMTP credentials by sending a test message, and saves them to mailSettings.ini beside the
 * executable only if that send succeeds. All four buttons go through trySmtpConnection, which then
 * calls saveSettings. The provider buttons use a fixed host, port 587 and SSL, and the custom
 * button parses port and SSL from the form first. fillMailList rebuilds the account combo box from
 * the file when the window opens and after each save and delete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows;

namespace iWPFControlLib
{
    public partial class EmailSettingsWindow : Window
    {
        /// <summary>
        /// Settings paths are resolved against the executable's folder, so they do not depend on
        /// the working directory.
        /// </summary>
        private string _appStartPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        public EmailSettingsWindow()
        {
            InitializeComponent();
            // If mailSettings.ini does not exist yet, fillMailList shows its read-error box here.
            fillMailList();
        }

        private void btnGmailSet(object sender, RoutedEventArgs e)
        {
            trySmtpConnection(2, txtGmailUserName.Text.ToString(), txtGmailPassword.Text.ToString(), "smtp.gmail.com", 587, true);
        }

        private void btnHotmailSet(object sender, RoutedEventArgs e)
        {
            trySmtpConnection(2, txtHotmailUserName.Text.ToString(), txtHotmailPassword.Text.ToString(), "smtp.live.com", 587, true);
        }

        private void btnYahooSet(object sender, RoutedEventArgs e)
        {
            trySmtpConnection(2, txtYahooUserName.Text.ToString(), txtYahooPassword.Text.ToString(), "smtp.mail.yahoo.com", 587, true);
        }

        private void btnSmtpSet(object sender, RoutedEventArgs e)
        {
            int port;
            bool ssl;
            // bool.TryParse accepts only "True" or "False" in any casing, so port "587" with
            // "true" passes, while "yes" or "25a" is rejected before any connection is tried.
            if (!int.TryParse(txtSmtpPort.Text, out port) || !bool.TryParse(cmbSmtpSSL.Text.ToString(), out ssl))
            {
                MessageBox.Show("Ayarlarınızı doğru yapmadınız!\nAyarlarınızı düzelterek tekrar deneyiniz.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            trySmtpConnection(2, txtSmtpUserName.Text.ToString(), txtSmtpPassword.Text.ToString(), txtSmtpUrl.Text.ToString(), port, ssl);
        }

        private void trySmtpConnection(int type, string userName, string password, string smtpUrl, int smtpPort, bool ssl)
        {
            // Any exception while building the client or sending ends in the error box, and
            // nothing is written.
            bool succeeded = true;
            try
            {
                SmtpClient client = new SmtpClient(smtpUrl, smtpPort);
                client.Credentials = new NetworkCredential(userName, password);
                client.EnableSsl = ssl;

                // When checked, the address typed in the form is both sender and recipient;
                // otherwise the login name must itself parse as an address or Send throws.
                string mailAddress = chkMailUserName.IsChecked == true ? txtSmtpMailAddress.Text : userName;

                client.Send(mailAddress, mailAddress, "DALTATRO WearDesign deneme mailidir.", "Bu mail, WearDesign tarafından otomatik olarak mail adresinizi doğrulamak için gönderilmiştir.<br>Mail adresiniz doğrulanmış olup artık sistem üzerinden gönderim sağlayabileceksiniz.");
            }
            catch (Exception)
            {
                MessageBox.Show("Ayarlarınızı doğru yapmadınız!\nAyarlarınızı düzelterek tekrar deneyiniz.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                succeeded = false;
            }

            if (succeeded)
            {
                if (saveSettings(type, userName, password, smtpUrl, smtpPort, ssl))
                {
                    MessageBox.Show(userName + ", başarıyla listeye eklendi.\nArtık bu adresten gönderim yapabileceksiniz.");
                    return;
                }
                MessageBox.Show("Bilinmeyen bir hata oluştu!", "HATA", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool saveSettings(int type, string userName, string password, string smtpUrl, int smtpPort, bool ssl)
        {
            try
            {
                // AppendText creates the file when it is missing, so the first saved account also
                // creates mailSettings.ini.
                using (StreamWriter writer = File.AppendText(_appStartPath + "\\mailSettings.ini"))
                {
                    // The line layout is type|user|password|host|port|ssl|address. The Base64
                    // alphabet contains no '|', so encoded fields cannot break the split. type and
                    // ssl are written unencoded, and the address always comes from
                    // txtSmtpMailAddress.
                    writer.WriteLine(string.Concat(
                        type.ToString(), "|",
                        Base64Encode(userName), "|",
                        Base64Encode(password), "|",
                        Base64Encode(smtpUrl), "|",
                        Base64Encode(smtpPort.ToString()), "|",
                        ssl.ToString(), "|",
                        Base64Encode(txtSmtpMailAddress.Text)));
                }
            }
            catch (Exception)
            {
                return false;
            }
            fillMailList();
            return true;
        }

        /// <summary>
        /// Encodes to UTF-8 and then Base64, so "ab" becomes "YWI="; Base64Decode reverses this.
        /// </summary>
        public static string Base64Encode(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(bytes);
        }

        private void deleteSelectedMail(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mComboBox.SelectedValue == null)
                {
                    return;
                }
                string selectedMail = mComboBox.SelectedValue.ToString();
                string line;
                StreamReader reader = new StreamReader(_appStartPath + "\\mailSettings.ini");
                // Kept lines go to a second file, which replaces the original only after both
                // streams are closed, while nothing holds the original open.
                StreamWriter writer = new StreamWriter(_appStartPath + "\\mailSettings2.ini");
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split('|');
                    // Field 1 is the encoded user name, and every matching line is dropped, so
                    // duplicates of one account are all removed together.
                    if (selectedMail != Base64Decode(parts[1]))
                    {
                        writer.WriteLine(line);
                    }
                }
                writer.Close();
                writer.Dispose();
                reader.Close();
                reader.Dispose();
                File.Delete(_appStartPath + "\\mailSettings.ini");
                File.Move(_appStartPath + "\\mailSettings2.ini", _appStartPath + "\\mailSettings.ini");
                fillMailList();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        private void fillMailList()
        {
            try
            {
                mComboBox.Items.Clear();
                string line;
                StreamReader reader = new StreamReader(_appStartPath + "\\mailSettings.ini");
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split('|');
                    mComboBox.Items.Add(Base64Decode(parts[1]));
                }
                reader.Close();
                reader.Dispose();
            }
            catch
            {
                MessageBox.Show("Mail ayar dosyası okunamıyor.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Throws FormatException on text that is not valid Base64.
        /// </summary>
        private string Base64Decode(string text)
        {
            byte[] bytes = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(bytes);
        }

        private void closeThis(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
