// Stands in for the network path to the backend servers: the app's HTTPS_PROXY/HTTP_PROXY point here.
// "CONNECT host:443" is answered 200, then TLS is ended on that connection with a certificate for the host
// signed by the local test CA (ca.pem / ca.key.pem), and the decrypted stream goes on to Kestrel's HTTP/1.1.
// Absolute-URI plain HTTP requests ("GET http://host/path") go straight on to Kestrel.
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipelines;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Connections;

namespace DorveNo.Backend
{
    public class Proxy
    {
        readonly X509Certificate2 _ca;
        readonly ConcurrentDictionary<string, X509Certificate2> _leaves = new ConcurrentDictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);

        public Proxy(string caCertPath, string caKeyPath)
        {
            _ca = X509Certificate2.CreateFromPemFile(caCertPath, caKeyPath);
        }

        /// <summary>
        /// Unlike a forwarding proxy, which on CONNECT opens a tunnel to host:port and relays the
        /// client's TLS to that server unread, this one dials nowhere: it ends TLS itself with a
        /// certificate it mints for the host and hands the decrypted requests to the local Kestrel,
        /// and a request that is not a CONNECT is likewise answered here rather than forwarded to
        /// its host.
        /// </summary>
        public async Task Handle(ConnectionContext ctx, ConnectionDelegate next)
        {
            var input = ctx.Transport.Input;
            byte[] connect = Encoding.ASCII.GetBytes("CONNECT ");
            string host = null;
            while (true)
            {
                var read = await input.ReadAsync();
                var buf = read.Buffer;
                var head = buf.Slice(0, Math.Min(buf.Length, connect.Length)).ToArray();
                bool isConnect = head.AsSpan().SequenceEqual(connect.AsSpan(0, head.Length));
                if (!isConnect || read.IsCompleted && head.Length < connect.Length)
                {
                    input.AdvanceTo(buf.Start);
                    await next(ctx);
                    return;
                }
                var text = Encoding.ASCII.GetString(buf.ToArray());
                int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (head.Length == connect.Length && end >= 0)
                {
                    var target = text.Substring(connect.Length, text.IndexOf(' ', connect.Length) - connect.Length);
                    int colon = target.LastIndexOf(':');
                    // The port after the last colon is dropped because it chooses no upstream
                    // here; a bracketed IPv6 literal with no port, such as "[::1]", ends with "]"
                    // and is kept whole.
                    host = colon > 0 && !target.EndsWith("]") ? target.Substring(0, colon) : target;
                    input.AdvanceTo(buf.GetPosition(end + 4));
                    break;
                }
                if (read.IsCompleted)
                    return;
                input.AdvanceTo(buf.Start, buf.End);
            }

            // The 200 goes out at once, before any server is reached, whereas a proxy that dials
            // the target answers only after the connection succeeds and otherwise returns an
            // error.
            await ctx.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
            var ssl = new SslStream(new DuplexStream(ctx.Transport), false);
            try
            {
                await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                {
                    ServerCertificate = Leaf(host.Trim('[', ']')),
                    ApplicationProtocols = new System.Collections.Generic.List<SslApplicationProtocol> { SslApplicationProtocol.Http11 }
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("TLS with the client failed for " + host + ": " + e.Message);
                return;
            }
            var original = ctx.Transport;
            ctx.Transport = new SslPipe(ssl);
            try { await next(ctx); }
            finally { ctx.Transport = original; await ssl.DisposeAsync(); }
        }

        /// <summary>Certificate for one host name (or IP), signed by the local test CA, made once per host.</summary>
        public X509Certificate2 Leaf(string host)
        {
            return _leaves.GetOrAdd(host, h =>
            {
                using var key = RSA.Create(2048);
                var req = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                if (IPAddress.TryParse(h, out var ip)) san.AddIpAddress(ip); else san.AddDnsName(h);
                req.CertificateExtensions.Add(san.Build());
                req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(_ca, true, false));
                var serial = new byte[12];
                RandomNumberGenerator.Fill(serial);
                serial[0] &= 0x7f;
                var now = DateTimeOffset.UtcNow;
                var notAfter = now.AddYears(1) < _ca.NotAfter ? now.AddYears(1) : new DateTimeOffset(_ca.NotAfter);
                using var cert = req.Create(_ca, now.AddDays(-1), notAfter, serial);
                return cert.CopyWithPrivateKey(key);
            });
        }

        /// <summary>The raw connection as one Stream, for SslStream.</summary>
        class DuplexStream : Stream
        {
            readonly Stream _in, _out;
            public DuplexStream(IDuplexPipe pipe) { _in = pipe.Input.AsStream(true); _out = pipe.Output.AsStream(true); }
            public override bool CanRead => true;
            public override bool CanWrite => true;
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] b, int o, int c) => _in.Read(b, o, c);
            public override ValueTask<int> ReadAsync(Memory<byte> m, CancellationToken t = default) => _in.ReadAsync(m, t);
            public override Task<int> ReadAsync(byte[] b, int o, int c, CancellationToken t) => _in.ReadAsync(b, o, c, t);
            public override void Write(byte[] b, int o, int c) => _out.Write(b, o, c);
            public override ValueTask WriteAsync(ReadOnlyMemory<byte> m, CancellationToken t = default) => _out.WriteAsync(m, t);
            public override Task WriteAsync(byte[] b, int o, int c, CancellationToken t) => _out.WriteAsync(b, o, c, t);
            public override void Flush() => _out.Flush();
            public override Task FlushAsync(CancellationToken t) => _out.FlushAsync(t);
            public override long Seek(long o, SeekOrigin s) => throw new NotSupportedException();
            public override void SetLength(long v) => throw new NotSupportedException();
        }

        class SslPipe : IDuplexPipe
        {
            public SslPipe(Stream s) { Input = PipeReader.Create(s); Output = PipeWriter.Create(s); }
            public PipeReader Input { get; }
            public PipeWriter Output { get; }
        }
    }
}
