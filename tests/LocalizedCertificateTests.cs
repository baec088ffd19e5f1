/*
 * Checks the text LocalizedCertificate gives for each certificate type: the three known types map
 * to their own wording, and an unknown type gives an empty string while its failed assertion is
 * caught from Trace through a listener writing to a StringWriter.
 */
namespace NationalInstruments.SoftFrontPanel.Certificates.Tests
{
    using System.Diagnostics;
    using System.IO;

    using Xunit;

    using Certificates = NationalInstruments.Config.Certificates;

    public class LocalizedCertificateTests
    {
        private static string TypeString(Certificates.CertificateType type)
        {
            return new LocalizedCertificate(new Certificates.Certificate("device.cer", type, null)).CertificateTypeString;
        }

        [Fact]
        public void EachCertificateTypeShowsItsOwnText()
        {
            Assert.Equal("Client certificate", TypeString(Certificates.CertificateType.ClientCertificate));
            Assert.Equal("Intermediate certificate authority", TypeString(Certificates.CertificateType.IntermediateCa));
            Assert.Equal("Trusted root certificate", TypeString(Certificates.CertificateType.TrustedRootCert));
        }

        [Fact]
        public void UnknownTypeShowsNothingAndLogsAnAssertion()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                // 99 matches none of the three declared CertificateType values.
                Assert.Equal(string.Empty, TypeString((Certificates.CertificateType)99));
                // Flushing makes the listener's buffered text reach the StringWriter before it is
                // read.
                listener.Flush();
                Assert.Contains("Invalid Certificate Type", log.ToString());
            }
            finally
            {
                // Removing the listener in finally keeps it from collecting later tests' Trace
                // output, even when an assertion above fails.
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
