// Stand-in for the BimAngle ForgeEngine DWG licence library, which is not served. It never
// validates a key: a licence stand-in always refuses, whatever the key.
using Bimangle.Libs.License.Types;
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Bimangle.ForgeEngine.Dwg
{
    public class LicenseSession : IDisposable
    {
        public LicenseSession(string clientId, string productName, string licenseKey)
        {
        }

        /// <summary>
        /// Always false: no key is ever accepted.
        /// </summary>
        public bool IsValid
        {
            get { return false; }
        }

        public static string LoadLicenseKeyFromFile(string path)
        {
            return File.ReadAllText(path).Trim();
        }

        public static LicenseInfo GetLicenseInfo(string clientId, string productName, string licenseKey)
        {
            return new LicenseInfo { IsActivated = false, HardwareId = GetHardwareId() };
        }

        /// <summary>
        /// Shows the product, this machine's hardware id and its state in a modal dialog.
        /// </summary>
        public static void ShowLicenseDialog(string clientId, string productName, IWin32Window parent, Action<byte[]> onImport)
        {
            using (var form = new Form())
            {
                form.Text = productName;
                form.ClientSize = new Size(420, 130);
                form.StartPosition = FormStartPosition.CenterScreen;
                var label = new Label
                {
                    Text = productName + "\r\nHardware ID: " + GetHardwareId() + "\r\nnot activated",
                    Location = new Point(12, 12),
                    Size = new Size(396, 70),
                };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(333, 92) };
                form.Controls.Add(label);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog(parent);
            }
        }

        public void Dispose()
        {
        }

        private static string GetHardwareId()
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount));
                return BitConverter.ToString(hash, 0, 8);
            }
        }
    }
}
