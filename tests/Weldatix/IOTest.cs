using System;
using System.IO;
using Weldatix.IO;
using Xunit;
using WxDirectory = Weldatix.IO.Directory;

namespace Weldatix.Tests.Weldatix
{
    public class IOTest
    {
        [Fact]
        public void XDeltaMakesADeltaThatPatchesTheBackupBack()
        {
            string f = Temp.Write(Path.Combine(Temp.Dir(), "model.o3d"), new string('a', 5000) + "first");
            XDelta.Version = XDeltaVersion.V_3;
            FileVersionManager.BackupVersion(f);
            File.WriteAllText(f, new string('a', 5000) + "second version");
            FileVersionManager.ComputeVersionDelta(f);
            string delta = f + XDelta.DeltaFileExtension;
            Assert.EndsWith("~~3", delta);
            Assert.True(new FileInfo(delta).Length < 1000);

            FileVersionManager.PatchFile(f + "~", f + ".patched", delta);
            Assert.Equal(File.ReadAllText(f), File.ReadAllText(f + ".patched"));

            FileVersionManager.ClearVersion(f, true);
            Assert.False(File.Exists(delta));
            Assert.False(File.Exists(f + "~"));
            Assert.Throws<XDeltaException>(() => XDelta.PatchFile(f, delta));
        }

        [Fact]
        public void FileVersionManagerMakesAndAppliesADeltaWithNoVersionSet()
        {
            // In a domain of its own XDelta.Version is what a caller finds (V_1: Debian's xdelta 1.1.3), whatever other tests set.
            string f = Temp.Write(Path.Combine(Temp.Dir(), "model.o3d"), new string('a', 5000) + "first");
            AppDomain domain = AppDomain.CreateDomain("no-version", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("file", f);
            domain.DoCallBack(DeltaAndPatch);
            Assert.Null(domain.GetData("error"));
            AppDomain.Unload(domain);
            Assert.True(File.Exists(f + "~~"));
            Assert.Equal(File.ReadAllText(f), File.ReadAllText(f + ".patched"));
        }

        static void DeltaAndPatch()
        {
            string f = (string)AppDomain.CurrentDomain.GetData("file");
            try
            {
                FileVersionManager.BackupVersion(f);
                File.WriteAllText(f, new string('a', 5000) + "second version");
                FileVersionManager.ComputeVersionDelta(f);
                FileVersionManager.PatchFile(f + "~", f + ".patched", f + XDelta.DeltaFileExtension);
            }
            catch (Exception e) { AppDomain.CurrentDomain.SetData("error", e.Message); } // XDeltaException cannot cross domains
        }

        [Fact]
        public void PathConverterAndPathHelperMapPaths()
        {
            Assert.Equal("/mnt/c/dir/f.txt", PathConverter.ParsePath(@"C:\dir\f.txt"));
            Assert.Equal("a/b", PathConverter.ParsePath(@"a\b"));
            Assert.Equal(@"c:\dir", PathConverter.LinuxToWindowsPath("/mnt/c/dir"));
            Assert.Equal(@"r:\home\x", PathConverter.LinuxToWindowsPath("/home/x"));
            Assert.True(PathConverter.Compare(@"C:\a\b", "/mnt/c/a/b"));
            Assert.Equal("/srv/a/b", PathConverter.RemotePathCombine(true, "/srv/", "/a", "b"));
            Assert.Equal(@"d:\x\y", PathConverter.RemotePathCombine(false, @"d:\x", "y"));
            Assert.Equal("/a", PathConverter.GetParentDir("/a/b"));
            Assert.Equal(@"C:\a", PathConverter.GetParentDir(@"C:\a\b"));
            Assert.Equal("a/b/c", PathHelper.Combine("a", "b", "c"));
            Assert.Contains("a|null", Assert.ThrowsAny<System.Exception>(() => PathHelper.Combine("a", null)).Message);
        }

        [Fact]
        public void DirectoryCreatesCopiesMovesAndSizes()
        {
            string dir = Temp.Dir(), src = Path.Combine(dir, "src");
            Temp.Write(Path.Combine(src, "a.txt"), "ab");
            Temp.Write(Path.Combine(src, "sub", "b.txt"), "cde");
            WxDirectory.CreateRecursiv(Path.Combine(dir, "x", "y", "z"));
            Assert.True(System.IO.Directory.Exists(Path.Combine(dir, "x", "y", "z")));

            Assert.True(WxDirectory.Copy(src, Path.Combine(dir, "copy"), true));
            Assert.Equal("cde", File.ReadAllText(Path.Combine(dir, "copy", "sub", "b.txt")));
            Assert.False(WxDirectory.Copy(src, Path.Combine(dir, "copy"), false));
            WxDirectory.Move(Path.Combine(dir, "copy"), Path.Combine(dir, "moved"));
            Assert.False(System.IO.Directory.Exists(Path.Combine(dir, "copy")));
            Assert.Equal(5, WxDirectory.GetDirSize(Path.Combine(dir, "moved")));
            Assert.Equal(0, WxDirectory.GetDirSize(Path.Combine(dir, "none")));
        }

        [Fact]
        public void FileHashIsTheMd5OfTheFile()
        {
            string f = Temp.Write(Path.Combine(Temp.Dir(), "f"), "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileHash.Singleton.GetFileHash(f));
        }
    }
}
