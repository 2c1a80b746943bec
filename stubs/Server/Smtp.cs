// Stand-in for the SMTP server the app sends its one e-mail through: the SmtpServer package on 127.0.0.1 with
// STARTTLS (a self-signed certificate for 127.0.0.1/localhost that this user's trusted roots hold), any login.
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Mail;
using SmtpServer.Net;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Server
{
    internal sealed class Smtp : IDisposable
    {
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        SmtpServer.SmtpServer server;

        public int Port { get; private set; }

        // Port 0 takes any free port; Port then tells which.
        public static async Task<Smtp> StartAsync(Store store, int port)
        {
            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(Certificate()).AuthenticationRequired(false))
                .Build();
            var started = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            var listeners = new EndpointListenerFactory();
            listeners.EndpointStarted += (sender, e) => started.TrySetResult(((IPEndPoint)e.LocalEndPoint).Port);
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(listeners);
            services.Add(new MailStore(store));
            services.Add(new DelegatingUserAuthenticator((user, password) => true));
            var smtp = new Smtp { server = new SmtpServer.SmtpServer(options, services) };
            var running = smtp.server.StartAsync(smtp.stop.Token);
            await Task.WhenAny(running, started.Task);
            if (!started.Task.IsCompleted)
            {
                await running;
                throw new InvalidOperationException("The SMTP stand-in did not start");
            }
            smtp.Port = started.Task.Result;
            return smtp;
        }

        public void Dispose()
        {
            stop.Cancel();
            server.Shutdown();
        }

        // One certificate, kept under the user's local data folder and reused, and trusted through the user's
        // root store (a folder on Linux that .NET's chain building reads). Being its own issuer, it may sign
        // certificates, or OpenSSL does not take it as a trust anchor; its subject is not "localhost", which the
        // system's snakeoil certificate already holds (the names it serves are in its alternative names).
        static X509Certificate2 Certificate()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "renlelia-stand-in");
            string file = Path.Combine(dir, "smtp-stand-in.pfx");
            X509Certificate2 certificate = null;
            if (File.Exists(file))
            {
                try
                {
                    certificate = X509CertificateLoader.LoadPkcs12FromFile(file, null, X509KeyStorageFlags.Exportable);
                }
                catch (CryptographicException)
                {
                }
                if (certificate != null && certificate.NotAfter < DateTime.Now.AddDays(7))
                {
                    certificate = null;
                }
            }
            if (certificate == null)
            {
                using var rsa = RSA.Create(2048);
                var request = new CertificateRequest("CN=RenleLia stand-in SMTP", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
                byte[] pfx = created.Export(X509ContentType.Pkcs12);
                Directory.CreateDirectory(dir);
                string temp = file + "." + Environment.ProcessId;
                File.WriteAllBytes(temp, pfx);
                File.Move(temp, file, true);
                certificate = X509CertificateLoader.LoadPkcs12(pfx, null, X509KeyStorageFlags.Exportable);
            }
            using (var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                roots.Open(OpenFlags.ReadWrite);
                if (roots.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                {
                    roots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
                }
            }
            return certificate;
        }

        // Each mail received is kept in the store: sender, envelope recipients (Bcc included), subject and text.
        sealed class MailStore : MessageStore
        {
            readonly Store store;

            public MailStore(Store store)
            {
                this.store = store;
            }

            public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                using var stream = new MemoryStream(buffer.ToArray());
                var message = MimeMessage.Load(stream, cancellationToken);
                var mail = new Data.Mail
                {
                    From = message.From.Mailboxes.FirstOrDefault()?.Address ?? transaction.From.AsAddress(),
                    To = transaction.To.Select(m => m.AsAddress()).ToList(),
                    Subject = message.Subject,
                    Body = message.TextBody ?? message.HtmlBody ?? "",
                    Received = DateTime.Now,
                };
                lock (store.Mail)
                {
                    store.Mail.Add(mail);
                }
                // Every stored message gets the Ok reply, and nothing is relayed onward to the
                // recipients' mail servers, as a real relaying SMTP server would do.
                return Task.FromResult(SmtpResponse.Ok);
            }
        }
    }
}
