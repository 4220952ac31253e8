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
            var psi = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process smtp = Process.Start(psi))
            {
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
                    Assert.Contains("FROM", error.Message);
                    Assert.False(sent);

                    mailer.From = "from@example.com";
                    mailer.FilesToAttach.Add(new FileInfo(attachment));
                    mailer.SendMessage();
                    Assert.True(sent);

                    string output = WaitFor(received, Path.GetFileName(attachment));
                    Assert.Contains("Subject: Test mail", output);
                    Assert.Contains("other@example.com", output);
                    Assert.Single(Regex.Matches(output, "MESSAGE FOLLOWS"));

                    // One mail a minute (here a second): the second in a minute is dropped, and each minute allows one again.
                    mailer.FilesToAttach.Clear();
                    mailer.AbortThreshold = 1;
                    ((System.Timers.Timer)typeof(Mailer).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mailer)).Interval = 1000;
                    for (int minute = 0; minute < 2; minute++)
                    {
                        sentCount = 0;
                        mailer.SendMessage();
                        mailer.SendMessage();
                        Assert.Equal(1, sentCount);
                        Thread.Sleep(1250);
                    }
                    sentCount = 0;
                    mailer.SendMessage();
                    Assert.Equal(1, sentCount);
                }
                finally
                {
                    smtp.Kill();
                }
            }
        }

        private static string WaitFor(StringBuilder output, string text)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (output)
                {
                    if (output.ToString().Contains(text)) return output.ToString();
                }
                Thread.Sleep(100);
            }
            lock (output) Assert.Contains(text, output.ToString());
            return null;
        }
    }
}
