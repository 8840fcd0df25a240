/*
 * Settings for the mail destination: subject, recipient list, body template and HTML flag, plus
 * the SMTP sender, login details, server address, port and SSL switch.
 */
using System.Collections.Generic;

namespace Correct.InfraCore.Logging.Destinations
{
    public class MailLogDestination : LogDestination
	{
		public string Subject { get; set; }
		public IEnumerable<string> RecipientsMails { get; set; }
		public string MessageTemplate { get; set; }
		public bool BodyIsHtml { get; set; }

		public string SenderMail { get; set; }
		public string Login { get; set; }
		public string Password { get; set; }
		public string Domain { get; set; }
		public string SmtpServerUrl { get; set; }
		public int SmtpServerPort { get; set; }
		public bool EnableSsl { get; set; }
	}
}
