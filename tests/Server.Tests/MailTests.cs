using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Feedback mail through the mail server on smtp.gmail.com:587 (pointed at this machine).
    /// </summary>
    [Collection("Station tables")]
    public class MailTests
    {
        [Fact]
        public void Mail_goes_out_over_starttls_with_its_copies_and_attachments()
        {
            // GUID-named maildir and attachment keep runs apart, so Assert.Single sees only this
            // test's mail.
            string maildir = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
            string attachment = Path.Combine(Path.GetTempPath(), "station-log-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(attachment, "robot log line");
            // Runs the SMTP script under python3 with a fresh maildir; the mail is read only after
            // the using block has disposed it.
            using (new StandIn("stubs/mail/smtp_server.py", "--maildir " + maildir, "/tmp/server-tests-smtp.link", "/usr/bin/python3"))
            {
                var mail_api = new MailAPI("station@example.com", "any password", "smtp.gmail.com", 587);
                // A second account keeps its own server; the first still sends through its own.
                new MailAPI("other@example.com", "other password", "smtp.other.example", 2525);
                mail_api.Send_Mail(
                    new List<string> { "support@company.example", "second@company.example" }, "Feedback from the station", "The robot stops.",
                    new List<string> { "copy@company.example" }, new List<string> { attachment }, "Ariel", "15");
            }
            // Exactly one file is expected: both recipients and the copy share one message, which
            // carries the subject, Cc line and attachment name.
            string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(maildir)));
            Assert.Contains("Subject: Feedback from the station", mail);
            Assert.Contains("second@company.example", mail);
            Assert.Contains("Cc: copy@company.example", mail);
            Assert.Contains(Path.GetFileName(attachment), mail);
            Assert.True(Manager.Validate_Email_address("support@company.example"));
        }

        [Fact]
        public void Feedback_without_network_fails_at_once()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotest, "test");
            Manager.Network_connection = false;
            Published.Clear();
            Manager.Send_Feedback("Feedback", "The robot stops.", true);
            // No wait is used, so the failed response must already be published when Send_Feedback
            // returns; Single also proves only one is sent.
            Assert.False(Assert.Single(Published.All().OfType<SendFeedbackResponseEvent>()).Success);
        }
    }
}
