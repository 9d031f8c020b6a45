/*
 * Sends HTML mail through one SmtpClient per instance, with host, port and credentials fixed in
 * the constructor. Each Send_Mail call builds a new MailMessage in the instance fields. The first
 * address is the To recipient, the others are added after it, CreateBody wraps the text in HTML,
 * and CC addresses and file attachments are added before the send. Is_valid_email and CreateBody
 * are static and work without an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace Server
{
    /// <summary>
    /// Sends HTML mail over SMTP with SSL always on, each instance with its own account and client.
    /// </summary>
    public class MailAPI
    {
        private MailMessage Mail_message;
        private SmtpClient Smtp_client;
        private MailAddress Mail_adress_from;
        private MailAddress Mail_adress_to;

        private string Source_mail;

        public MailAPI(string source_mail, string password, string smtp, int smtp_port)
        {
            Source_mail = source_mail;

            // source_mail is used both as the login name and, in Send_Mail, as the From address.
            Smtp_client = new SmtpClient(smtp);
            Smtp_client.Credentials = new NetworkCredential(source_mail, password);
            Smtp_client.Port = smtp_port;
            Smtp_client.EnableSsl = true;
        }

        public void Send_Mail(List<string> mail_address, string subject, string message = "",
            List<string> cc_address = null, List<string> attached_files = null, string font = "Ariel", string font_size = "30")
        {
            // A null list sends nothing and raises no error. An empty list throws from
            // ElementAt(0).
            if (mail_address != null)
            {
                Mail_adress_from = new MailAddress(Source_mail);
                Mail_adress_to = new MailAddress(mail_address.ElementAt(0));

                Mail_message = new MailMessage(Mail_adress_from, Mail_adress_to);

                for (int j = 1; j < mail_address.Count; j++)
                {
                    Mail_message.To.Add(mail_address.ElementAt(j));
                }

                Mail_message.Subject = subject;
                Mail_message.IsBodyHtml = true;

                // CreateBody already sets Mail_message.Body itself; this assignment stores the
                // same string again.
                Mail_message.Body = CreateBody(Mail_message, message, font, font_size);

                if (cc_address != null)
                {
                    foreach (string address in cc_address)
                    {
                        Mail_message.CC.Add(address);
                    }
                }

                // An Attachment for a missing file throws before Send is reached. Attachments
                // opened before that point are still disposed by the finally block, and the
                // exception then propagates.
                try
                {
                    if (attached_files != null)
                    {
                        foreach (string file in attached_files)
                        {
                            Mail_message.Attachments.Add(new Attachment(file));
                        }
                    }

                    Smtp_client.Send(Mail_message);
                }
                finally
                {
                    // Disposing the attachments releases the files they hold open, whether the
                    // send went through or failed.
                    Mail_message.Attachments.Dispose();
                }
            }
        }
        /// <summary>
        /// The address must both parse as a MailAddress and contain a dot somewhere. "user@host"
        /// parses but returns false, while "a.b@host" returns true because the dot is in the local
        /// part. Null makes the constructor throw, so it returns false.
        /// </summary>
        public static bool Is_valid_email(string email)
        {
            try
            {
                MailAddress address = new MailAddress(email);

                if (email.IndexOf('.') == -1)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public static string CreateBody(MailMessage mail, string body, string font, string font_size)
        {
            // Font, size and body are inserted as given. The body is shown in an italic span, and
            // font_size "30" becomes "font-size:30pt". HTML inside message is rendered as markup.
            mail.Body = string.Format(
                @"<html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml"">
<head>
       <meta charset=""utf-8"" />
    <title></title>
</head>
<body>
       <span style='font-family:""{0}"";font-size:{1}pt ;font-style:italic;'>{2}</span>
</body>
</html>", font, font_size, body);

            return mail.Body;
        }
    }
}
