using System;
using System.Collections.Generic;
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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends an HTML mail written in the given font and size.
        /// </summary>
        public void Send_Mail(List<string> to_addresses, string subject, string message, List<string> cc_addresses, List<string> attached_files, string font, string font_size)
        {
            throw new NotImplementedException();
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
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
