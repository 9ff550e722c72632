// Stands in for the vendor's catalog publishing: builds the index catalog, the system catalog and
// the ISV catalog for one machine as cabinet files (made by Debian's gcab), signs each cabinet with
// a key of its own (openssl) and puts the update packages next to them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Stubs.ObviriaCatalog
{
    /// <summary>One update package the stand-in catalog offers.</summary>
    public sealed class StubPackage
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; } = "1.0";
        public string SystemId { get; set; }
        public bool Isv { get; set; }
        public string Criticality { get; set; } = "Recommended";
        /// <summary>The installer; by default a copy of this program, which as an installer only records that it ran.</summary>
        public byte[] Content { get; set; } = File.ReadAllBytes(typeof(StubPackage).Assembly.Location);
    }

    public sealed class CatalogBuilder
    {
        public static readonly byte[] Marker = Encoding.ASCII.GetBytes("TXSIG001");
        private readonly string _Folder;

        public CatalogBuilder(string folder)
        {
            _Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(_Folder);
        }

        /// <summary>The certificate clients must trust to accept these catalogs (DER).</summary>
        public string CertificatePath => Path.Combine(_Folder, "signer.cer");

        private string KeyPath => Path.Combine(_Folder, "signer.key");

        /// <summary>
        /// Writes the catalogs for a machine (system id, OS vendor/version/architecture) offering the
        /// given packages, served under baseUrl (e.g. http://127.0.0.1:8732/catalog/).
        /// </summary>
        public void Build(string baseUrl, string systemId, string osVendor, string osVersion, string osArch,
            IEnumerable<StubPackage> packages)
        {
            EnsureKey();
            var list = packages.ToList();
            var baseLocation = baseUrl.Substring(baseUrl.IndexOf("://", StringComparison.Ordinal) + 3).TrimEnd('/');
            foreach (var package in list)
            {
                Directory.CreateDirectory(Path.Combine(_Folder, "drivers"));
                File.WriteAllBytes(Path.Combine(_Folder, "drivers", package.Id + ".exe"), package.Content);
            }

            XElement Manifest(IEnumerable<StubPackage> items) => new XElement("Manifest",
                new XAttribute("baseLocation", baseLocation),
                new XAttribute("baseLocationAccessProtocols", "HTTP"),
                items.Select(p => new XElement("SoftwareComponent",
                    new XAttribute("packageID", p.Id),
                    new XAttribute("path", "drivers/" + p.Id + ".exe"),
                    new XAttribute("vendorVersion", p.Version),
                    new XAttribute("packageType", "LWXP"),
                    new XAttribute("criticality", p.Criticality),
                    new XAttribute("isv", p.Isv),
                    new XAttribute("size", p.Content.Length),
                    new XAttribute("hashMD5", Md5(p.Content)),
                    new XElement("Name", p.Name),
                    new XElement("SupportedSystems", new XElement("Brand", new XElement("Model", new XAttribute("systemID", p.SystemId ?? systemId)))),
                    new XElement("SupportedOperatingSystems", new XElement("OperatingSystem",
                        new XAttribute("osVendor", osVendor), new XAttribute("osVersion", osVersion), new XAttribute("osArch", osArch))))));

            WriteCab("CatalogPC", Manifest(list));
            WriteCab("IsvCatalogPC", Manifest(list.Where(p => p.Isv)));
            WriteCab("CatalogIndexPC", new XElement("ManifestIndex",
                new XAttribute("baseLocation", baseLocation),
                new XAttribute("baseLocationAccessProtocols", "HTTP"),
                new XElement("GroupManifest",
                    new XElement("SupportedSystems", new XElement("Brand", new XElement("Model", new XAttribute("systemID", systemId)))),
                    new XElement("ManifestInformation", new XAttribute("path", "CatalogPC.cab"), new XAttribute("inventoryCollectorType", "COMPACT"))),
                new XElement("InventoryComponent", new XAttribute("inventoryCollectorType", "COMPACT"),
                    new XAttribute("vendorVersion", "1.0"), new XAttribute("path", "invcol.exe"))));
        }

        private void WriteCab(string name, XElement root)
        {
            var work = Path.Combine(_Folder, "work-" + name);
            Directory.CreateDirectory(work);
            var xml = Path.Combine(work, name + ".xml");
            root.Save(xml);
            var cab = Path.Combine(_Folder, name + ".cab");
            File.Delete(cab);
            Run("gcab", $"-c -n \"{cab}\" \"{xml}\"");
            Directory.Delete(work, true);
            Sign(cab);
        }

        /// <summary>Appends the signature block (RSA SHA-256 of the content, its length, the marker).</summary>
        public void Sign(string file)
        {
            EnsureKey();
            var signature = file + ".sig";
            Run("openssl", $"dgst -sha256 -sign \"{KeyPath}\" -out \"{signature}\" \"{file}\"");
            var bytes = File.ReadAllBytes(signature);
            File.Delete(signature);
            using (var stream = new FileStream(file, FileMode.Append))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                stream.Write(Marker, 0, Marker.Length);
            }
        }

        private void EnsureKey()
        {
            if (File.Exists(KeyPath) && File.Exists(CertificatePath))
                return;
            var pem = Path.Combine(_Folder, "signer.pem");
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout \"{KeyPath}\" -out \"{pem}\" -days 365 -subj \"/CN=Catalog stand-in\"");
            Run("openssl", $"x509 -in \"{pem}\" -outform der -out \"{CertificatePath}\"");
        }

        private static string Md5(byte[] content)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(content)).Replace("-", string.Empty);
        }

        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments)
                   { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{file} {arguments} failed: {error}");
            }
        }
    }
}
