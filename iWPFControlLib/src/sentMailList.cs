/*
 * Holds one parsed sentMails.ini line; its MailID doubles as the entry's zero-based position in
 * the loaded list.
 */
namespace iWPFControlLib
{
    public struct sentMailList
    {
        public int MailID { get; set; }
        public string ReceiverMail { get; set; }
        public string SentDate { get; set; }
        public string MailSubject { get; set; }
        public string MailContent { get; set; }
        public string AttachmentPath { get; set; }
    }
}
