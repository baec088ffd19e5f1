// Plays the host application's part: opens the certificate window for the
// device URI given on the command line. Runs on Windows only.
namespace NationalInstruments.SoftFrontPanel.Certificates.Example
{
    using System;
    using System.Windows;

    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new Application().Run(new CertificateManagementWindow(new Uri(args[0])));
        }
    }
}
