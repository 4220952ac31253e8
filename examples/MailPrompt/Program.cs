/*
 * Needs at least four arguments, else prints the usage and returns 2. It logs its start and asks a
 * Yes/No question; any answer but Yes returns 1 without mailing. On Yes it sends one mail, and
 * Mailer's events set the exit code: 0 only after OnMailSent, otherwise 1.
 */
using System;
using System.Windows.Forms;
using JALVIRIO.Encryption;
using JALVIRIO.Utilities;
using JALVIRIO.Utilities.Authentication;
using JALVIRIO.Utilities.Communications;

namespace MailPrompt
{
    /// <summary>
    /// Example of the two JALVIRIO libraries: logs through Logger, asks with DialogPrompt whether to
    /// send, then sends a short mail with Mailer and prints what it reports.
    /// Usage: MailPrompt.exe smtp-host port from to [user password]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: MailPrompt.exe smtp-host port from to [user password]");
                return 2;
            }

            Logger logger = Logger.GetInstance();
            Console.WriteLine("Logging to " + logger.OutputPath);
            logger.WriteLine("MailPrompt started");

            if (DialogPrompt.Show(null, "MailPrompt", "Send a test mail to " + args[3] + "?", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                logger.WriteLine("The user chose not to send");
                Console.WriteLine("Not sent.");
                return 1;
            }

            // Only the OnMailSent handler sets 0; an OnMailError report just prints, so the exit
            // code stays 1.
            int result = 1;
            // int.Parse throws FormatException when the port argument is not a whole number,
            // before any mail is built.
            using (var mailer = new Mailer(args[0], int.Parse(args[1]), Mailer.MailSecurity.None))
            {
                mailer.From = args[2];
                mailer.To = args[3];
                mailer.Subject = "MailPrompt test";
                mailer.BodyText = "A test mail sent by the MailPrompt example.";
                // Login is set only when both user and password are given: with five arguments the
                // user name goes unused and SMTPAuthCredentials stays unset.
                if (args.Length >= 6)
                    mailer.SMTPAuthCredentials = new UserCredentials(args[4], EncryptionManager.ConvertToSecureString(args[5]));

                mailer.OnMailSent += (s, e) => { Console.WriteLine("Mail sent."); result = 0; };
                mailer.OnMailError += (s, e) => Console.WriteLine("Mail error: " + e.Message);
                mailer.SendMessage();
            }
            return result;
        }
    }
}
