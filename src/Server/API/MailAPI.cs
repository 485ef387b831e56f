/*
 * Builds one HTML message at a time from a fixed sender and SMTP server, sends it and frees it
 * again. The Mail field holds the current message only while Send_Mail runs: Release_mail disposes
 * it before each new message and after sending, which also closes the attachment files.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace Server
{
    /// <summary>
    /// Sends HTML mail through an SMTP server.
    /// </summary>
    public class MailAPI
    {
        private readonly string Source_mail;
        private readonly string User_name;
        private readonly string Password;
        private readonly string Smtp;
        private readonly int Port;
        /// <summary>
        /// Stays set only if sending throws; the next Send_Mail or Release_mail then disposes it.
        /// </summary>
        private MailMessage Mail;

        public MailAPI(string source_mail, string user_name, string password, string smtp, int port)
        {
            Source_mail = source_mail;
            User_name = user_name;
            Password = password;
            Smtp = smtp;
            Port = port;
        }

        /// <summary>
        /// Frees what the previous mail held (message, attachments).
        /// </summary>
        public void Release_mail()
        {
            Mail?.Dispose();
            Mail = null;
        }

        /// <summary>
        /// Sends an HTML mail written in the given font and size.
        /// </summary>
        public void Send_Mail(List<string> to_addresses, string subject, string message, List<string> cc_addresses, List<string> attached_files, string font, string font_size)
        {
            // Disposes any message left over from an earlier send that threw before the final
            // release.
            Release_mail();
            // The font and size are inserted into the style attribute as given, with the size read
            // as pixels; for example, "12" gives font-size:12px.
            Mail = new MailMessage
            {
                From = new MailAddress(Source_mail),
                Subject = subject,
                IsBodyHtml = true,
                Body = "<div style=\"font-family:" + font + "; font-size:" + font_size + "px\">" + message + "</div>"
            };
            foreach (string address in to_addresses)
                Mail.To.Add(address);
            // Null cc and attachment lists are treated as empty, but to_addresses must not be
            // null.
            foreach (string address in cc_addresses ?? new List<string>())
                Mail.CC.Add(address);
            foreach (string file in attached_files ?? new List<string>())
                Mail.Attachments.Add(new Attachment(file));

            using (SmtpClient client = new SmtpClient(Smtp, Port))
            {
                // Credentials are attached only when a user name is set; otherwise the client
                // sends none.
                if (!string.IsNullOrEmpty(User_name))
                    client.Credentials = new NetworkCredential(User_name, Password);
                client.Send(Mail);
            }
            Release_mail();
        }

        /// <summary>
        /// True when the text is one plain mail address (no display name).
        /// </summary>
        public static bool Is_valid_email(string email)
        {
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (ArgumentException)
            {
                // Thrown for null or empty input.
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
