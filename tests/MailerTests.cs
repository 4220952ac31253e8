/*
 * Runs a local SMTP debugging server from Python's aiosmtpd and sends mail to it through Mailer.
 * The server's output is read on another thread into a locked buffer that WaitFor polls. The test
 * checks that a mail without a sender is refused through OnMailError. It then checks that a mail
 * with an attachment and two recipients arrives as one message, and that AbortThreshold lets one
 * mail through per timer period.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JALVIRIO.Utilities.Communications;
using Xunit;

namespace Tests
{
    public class MailerTests
    {
        [Fact]
        public void MailWithAttachmentReachesTheServerAndOneWithoutFromDoesNot()
        {
            int port = Net.FreePort();
            var received = new StringBuilder();
            // -u keeps Python's output unbuffered, so each line reaches the test as soon as it is
            // printed. -n skips setuid, and -l sets the listen address.
            var psi = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process smtp = Process.Start(psi))
            {
                // Output lines arrive off the test thread, so every access to the buffer takes its
                // lock.
                smtp.OutputDataReceived += (s, e) => { lock (received) received.AppendLine(e.Data); };
                smtp.BeginOutputReadLine();
                try
                {
                    Net.WaitForListener(port);
                    string attachment = Path.Combine(Path.GetTempPath(), "attached-" + Guid.NewGuid().ToString("N") + ".txt");
                    File.WriteAllText(attachment, "attached text");

                    Exception error = null;
                    bool sent = false;
                    var mailer = new Mailer("127.0.0.1", port, Mailer.MailSecurity.None) { To = "to@example.com;other@example.com", Subject = "Test mail" };
                    int sentCount = 0;
                    mailer.OnMailError += (s, e) => error = e;
                    mailer.OnMailSent += (s, e) => { sent = true; sentCount++; };

                    mailer.SendMessage();
                    // With no From set, SendMessage reports the problem through OnMailError
                    // instead of throwing, and OnMailSent does not fire.
                    Assert.Contains("FROM", error.Message);
                    Assert.False(sent);

                    mailer.From = "from@example.com";
                    mailer.FilesToAttach.Add(new FileInfo(attachment));
                    mailer.SendMessage();
                    Assert.True(sent);

                    string output = WaitFor(received, Path.GetFileName(attachment));
                    Assert.Contains("Subject: Test mail", output);
                    Assert.Contains("other@example.com", output);
                    // The debugging server prints this marker once per message, so a single match
                    // means both recipients shared one mail.
                    Assert.Single(Regex.Matches(output, "MESSAGE FOLLOWS"));

                    // One mail a minute (here two seconds): the second in a minute is dropped, and each minute allows one again.
                    mailer.FilesToAttach.Clear();
                    mailer.AbortThreshold = 1;
                    // Reads the private _timer field so the test can shorten its period and watch
                    // it elapse.
                    var minute = (System.Timers.Timer)typeof(Mailer).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mailer);
                    var minuteOver = new AutoResetEvent(false);
                    minute.Elapsed += (s, e) => minuteOver.Set();
                    minute.Interval = 2000;
                    for (int i = 0; i < 2; i++)
                    {
                        sentCount = 0;
                        mailer.SendMessage();
                        mailer.SendMessage();
                        // With a threshold of 1, the second send in the same period is dropped, so
                        // only one OnMailSent fires.
                        Assert.Equal(1, sentCount);
                        // Waits for the period to end before the next round, and fails after 5 s.
                        Assert.True(minuteOver.WaitOne(5000));
                    }
                    sentCount = 0;
                    mailer.SendMessage();
                    Assert.Equal(1, sentCount);
                }
                finally
                {
                    // Kills the server even when an assertion has failed.
                    smtp.Kill();
                }
            }
        }

        private static string WaitFor(StringBuilder output, string text)
        {
            // Up to 100 polls, 100 ms apart, about 10 s in all.
            for (int i = 0; i < 100; i++)
            {
                lock (output)
                {
                    if (output.ToString().Contains(text)) return output.ToString();
                }
                Thread.Sleep(100);
            }
            // On timeout this assertion fails and shows the whole server output.
            lock (output) Assert.Contains(text, output.ToString());
            return null;
        }
    }
}
