// Stand-in for the Serilog.Sinks.Email package, which no registry serves here.
// Holds only what SerilogLoggingModule calls: EmailConnectionInfo and WriteTo.Email(...).
// Each event is rendered with the output template and sent with System.Net.Mail.SmtpClient.
using System.Net;
using System.Net.Mail;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog.Sinks.Email
{
    public class EmailConnectionInfo
    {
        public string FromEmail { get; set; }
        public string ToEmail { get; set; }
        public string MailServer { get; set; }
        public int Port { get; set; } = 25;
        public bool EnableSsl { get; set; }
        public NetworkCredential NetworkCredentials { get; set; }
        public string EmailSubject { get; set; } = "Log Email";
        public bool IsBodyHtml { get; set; }
    }

    public class EmailSink : ILogEventSink
    {
        private readonly EmailConnectionInfo _connectionInfo;
        private readonly MessageTemplateTextFormatter _formatter;

        public EmailSink(EmailConnectionInfo connectionInfo, string outputTemplate)
        {
            _connectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));
            _formatter = new MessageTemplateTextFormatter(outputTemplate);
        }

        /// <summary>
        /// Sends one mail per event, synchronously inside Emit, unlike the package's sink, which
        /// queues events and mails them in batches.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            var body = new StringWriter();
            _formatter.Format(logEvent, body);

            using var message = new MailMessage
            {
                From = new MailAddress(_connectionInfo.FromEmail),
                Subject = _connectionInfo.EmailSubject,
                Body = body.ToString(),
                IsBodyHtml = _connectionInfo.IsBodyHtml
            };
            foreach (var recipient in _connectionInfo.ToEmail.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                message.To.Add(recipient);
            }

            using var client = new SmtpClient(_connectionInfo.MailServer, _connectionInfo.Port)
            {
                EnableSsl = _connectionInfo.EnableSsl,
                Credentials = _connectionInfo.NetworkCredentials
            };
            client.Send(message);
        }
    }

    public static class EmailSinkExtensions
    {
        internal const string DefaultOutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}";

        public static LoggerConfiguration Email(this LoggerSinkConfiguration loggerConfiguration, EmailConnectionInfo connectionInfo,
            string outputTemplate = DefaultOutputTemplate, LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum)
        {
            return loggerConfiguration.Sink(new EmailSink(connectionInfo, outputTemplate), restrictedToMinimumLevel);
        }
    }
}
