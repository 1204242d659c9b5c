/*
 * Tests EmailAlert in two parts. CheckError decides from the alert settings which LED error
 * messages are mailed. sendEmailToReceivers delivers one message through the SMTP server named in
 * the settings. The mail test runs a one-session fake SMTP server on a loopback port, so the
 * recorded commands and message text can be checked. Each test changes the shared
 * ConfigSetting.Default.EmailAlert, and the class restores it after every test.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// The e-mail alert: which errors are mailed, and the mail itself through the SMTP server the
    /// settings name (a fake one on 127.0.0.1).
    /// </summary>
    public sealed class EmailAlertTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the class anew for each test and calls Dispose after it, so the saved
        /// value is read before the test and written back afterwards.
        /// </summary>
        private readonly EmailAlertSettings _saved = ConfigSetting.Default.EmailAlert;

        public void Dispose()
        {
            ConfigSetting.Default.EmailAlert = _saved;
        }

        [Fact]
        public void CheckErrorIsTrueOnlyForTheChosenLedCategories()
        {
            MdaCommand.Instance.LoadLEDIndicator();
            // With no alert settings, nothing is mailed.
            ConfigSetting.Default.EmailAlert = null;
            Assert.False(EmailAlert.CheckError("Lamp door is not closed"));
            ConfigSetting.Default.EmailAlert = new EmailAlertSettings { SystemError = false, LampError = true, FanError = false, TempError = false };
            Assert.True(EmailAlert.CheckError("Lamp door is not closed"));
            Assert.False(EmailAlert.CheckError("Fan 1 error"));
            // Messages outside the chosen categories, including None and unknown texts, give
            // false.
            Assert.False(EmailAlert.CheckError("None"));
            Assert.False(EmailAlert.CheckError("Unknown error"));
        }

        [Fact]
        public async Task AlertMailGoesToEveryReceiverThroughTheConfiguredServer()
        {
            // Port 0 lets the system choose a free port, which is read back below for the
            // settings.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                ConfigSetting.Default.EmailAlert = new EmailAlertSettings
                {
                    SmtpServer = "127.0.0.1",
                    SmtpPort = ((IPEndPoint)listener.LocalEndpoint).Port,
                    Sender = "dms@example.test",
                    Receivers = "a@example.test; b@example.test"
                };
                // The listener is already started, so the connection waits in its backlog until
                // FakeSmtp accepts it.
                EmailAlert.sendEmailToReceivers("Error: Fan 1 error", "[DMS Local] ERROR");
                string received = await FakeSmtp(listener).WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Contains("MAIL FROM:<dms@example.test>", received);
                Assert.Contains("RCPT TO:<a@example.test>", received);
                Assert.Contains("RCPT TO:<b@example.test>", received);
                Assert.Contains("Subject: [DMS Local] ERROR", received);
                Assert.Contains("Error: Fan 1 error", received);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Answers one SMTP session with 250 to everything and returns what the client sent.
        /// </summary>
        private static async Task<string> FakeSmtp(TcpListener listener)
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            using NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream);
            // SMTP lines end in CRLF, and AutoFlush sends each reply at once so the client is not
            // left waiting.
            StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            StringBuilder received = new StringBuilder();
            await writer.WriteLineAsync("220 fake");
            string line;
            // QUIT ends the session and is neither recorded nor answered.
            while ((line = await reader.ReadLineAsync()) != null && !line.StartsWith("QUIT"))
            {
                received.AppendLine(line);
                if (line.StartsWith("DATA"))
                {
                    await writer.WriteLineAsync("354 go on");
                    // Message lines are read until the lone '.' that ends DATA, and they are kept
                    // along with the commands.
                    while ((line = await reader.ReadLineAsync()) != ".")
                    {
                        received.AppendLine(line);
                    }
                }
                // Every command, and the end of DATA, gets a 250 reply.
                await writer.WriteLineAsync("250 ok");
            }
            return received.ToString();
        }
    }
}
