using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrotliSharpLib;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;
using Microsoft.CSharp;
using Mono.Cecil;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds installer payloads the way the installer's build embeds them: the test output is copied to
/// a new folder, Installer.exe there gets the payload resources, and the install runs in an
/// AppDomain based on that folder.
/// </summary>
static class Sandbox
{
    public static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "installer-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Runs Extract.ExtractAndRunActions (or, with extractOnly, Payload.ExtractPayload).</summary>
    public static (int exitCode, string installDir) Install(Dictionary<string, byte[]> resources, string outputDir, bool skipInstanceCheck = true, bool extractOnly = false)
    {
        var baseDir = NewDir();
        var testBin = AppDomain.CurrentDomain.BaseDirectory;
        foreach (var file in Directory.GetFiles(testBin).Where(f => !f.EndsWith("SQLite.Interop.dll")))
            File.Copy(file, Path.Combine(baseDir, Path.GetFileName(file)));
        // One copy of the native SQLite per process: a second copy loaded beside the first crashes.
        File.WriteAllText(Path.Combine(baseDir, "System.Data.SQLite.dll.config"),
            $"<configuration><dllmap dll=\"SQLite.Interop.dll\" target=\"{Path.Combine(testBin, "SQLite.Interop.dll")}\"/></configuration>");

        using (var module = ModuleDefinition.ReadModule(Path.Combine(testBin, "Installer.exe")))
        {
            foreach (var r in resources)
                module.Resources.Add(new EmbeddedResource(r.Key, ManifestResourceAttributes.Public, r.Value));
            module.Write(Path.Combine(baseDir, "Installer.exe"));
        }

        var domain = AppDomain.CreateDomain("installer-" + Path.GetFileName(baseDir), null, new AppDomainSetup { ApplicationBase = baseDir });
        try
        {
            var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            var result = extractOnly ? runner.Extract(outputDir) : runner.Run(outputDir, skipInstanceCheck);
            return (int.Parse(result[0]), result[1]);
        }
        finally
        {
            AppDomain.Unload(domain);
            Directory.Delete(baseDir, true);
        }
    }

    public class Runner : MarshalByRefObject
    {
        public string[] Run(string outputDir, bool skipInstanceCheck)
        {
            var (code, dir) = Installer.Extract.ExtractAndRunActions(outputDir, skipInstanceCheck, null);
            return new[] { ((int)code).ToString(), dir };
        }

        public string[] Extract(string outputDir)
        {
            var (ok, dir, combined) = Installer.Payload.ExtractPayload(outputDir);
            return new[] { ok && !combined ? "0" : "1", dir };
        }
    }

    /// <summary>Brotli-compressed tar of folder, its entries below topName.</summary>
    public static byte[] FullPayload(string folder, string topName)
    {
        var tar = new MemoryStream();
        using (var output = new TarOutputStream(tar, Encoding.UTF8) { IsStreamOwner = false })
        {
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                var bytes = File.ReadAllBytes(file);
                var entry = TarEntry.CreateTarEntry(topName + "/" + file.Substring(folder.Length + 1).Replace('\\', '/'));
                entry.Size = bytes.Length;
                output.PutNextEntry(entry);
                output.Write(bytes, 0, bytes.Length);
                output.CloseEntry();
            }
        }
        var raw = tar.ToArray();
        return Brotli.CompressBuffer(raw, 0, raw.Length);
    }

    /// <summary>
    /// A BSDIFF40 patch from oldData to newData: one control entry that adds the byte differences
    /// over the common length and inserts the rest of newData.
    /// </summary>
    public static byte[] BsDiff(byte[] oldData, byte[] newData)
    {
        long add = Math.Min(oldData.Length, newData.Length);
        var ctrl = new byte[24];
        Offt(add, ctrl, 0);
        Offt(newData.Length - add, ctrl, 8);
        Offt(0, ctrl, 16);
        var diff = new byte[add];
        for (int i = 0; i < add; i++)
            diff[i] = (byte)(newData[i] - oldData[i]);
        var extra = newData.Skip((int)add).ToArray();

        byte[] c = BZip(ctrl), d = BZip(diff), e = BZip(extra);
        var header = new byte[32];
        Encoding.ASCII.GetBytes("BSDIFF40").CopyTo(header, 0);
        Offt(c.Length, header, 8);
        Offt(d.Length, header, 16);
        Offt(newData.Length, header, 24);
        return header.Concat(c).Concat(d).Concat(e).ToArray();
    }

    static void Offt(long value, byte[] target, int offset)
    {
        for (int i = 0; i < 8; i++)
            target[offset + i] = (byte)(value >> (8 * i));
    }

    static byte[] BZip(byte[] data)
    {
        var ms = new MemoryStream();
        using (var bz = new BZip2OutputStream(ms) { IsStreamOwner = false })
            bz.Write(data, 0, data.Length);
        return ms.ToArray();
    }

    /// <summary>A self-signed certificate (DER) with the given subject.</summary>
    public static byte[] Certificate(string subject)
    {
        var keys = new RsaKeyPairGenerator();
        keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
        var pair = keys.GenerateKeyPair();
        var builder = new X509V3CertificateGenerator();
        builder.SetSerialNumber(BigInteger.One);
        builder.SetIssuerDN(new X509Name(subject));
        builder.SetSubjectDN(new X509Name(subject));
        builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
        builder.SetPublicKey(pair.Public);
        return builder.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private)).GetEncoded();
    }

    static readonly Dictionary<int, byte[]> programs = new Dictionary<int, byte[]>();

    /// <summary>
    /// A small program that appends its command line to the file named by INSTALLER_TEST_MARKER and
    /// exits with exitCode.
    /// </summary>
    public static byte[] Program(int exitCode)
    {
        if (!programs.TryGetValue(exitCode, out var bytes))
        {
            var path = Path.Combine(NewDir(), "program.exe");
            var source = "class P { static int Main() { var f = System.Environment.GetEnvironmentVariable(\"INSTALLER_TEST_MARKER\");"
                + " if (f != null) System.IO.File.AppendAllText(f, System.Environment.CommandLine + \"\\n\"); return " + exitCode + "; } }";
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = path }, source);
            Assert.Empty(result.Errors);
            programs[exitCode] = bytes = File.ReadAllBytes(path);
        }
        return bytes;
    }
}
