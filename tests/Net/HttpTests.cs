using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Weldatix.Net.Internet.HTTP;
using Weldatix.Net.Internet.Serialization.Formatters;
using Weldatix.Text;
using Xunit;

namespace Weldatix.Tests.Net
{
    /// <summary>A small HTTP server on 127.0.0.1:80 (the port the downloader uses): files, and calc/Add.ashx.</summary>
    [Collection("Net")]
    public class HttpTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root = Path.Combine(Path.GetTempPath(), "wxhttp-" + Guid.NewGuid());

        public HttpTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "tmp"));
            listener.Prefixes.Add("http://127.0.0.1:80/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string path = ctx.Request.Url.AbsolutePath;
                byte[] answer;
                if (path == "/calc/Add.ashx")
                {
                    MemoryStream body = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(body);
                    byte[] req = body.ToArray();
                    int sum = 0;
                    for (int i = 0, pos = 4; i < ByteUtils.ConvertToInt32(req, 0); i++)
                    {
                        int len = ByteUtils.ConvertToInt32(req, pos);
                        byte[] arg = new byte[len];
                        Array.Copy(req, pos + 4, arg, 0, len);
                        sum += (int)CompactBinaryFormatter.FromByteBuffer(arg);
                        pos += 4 + len;
                    }
                    answer = CompactBinaryFormatter.ToByteBuffer(sum);
                }
                else if (path.StartsWith("/files/")) answer = Encoding.ASCII.GetBytes("content of " + path.Substring(7));
                else if (path == "/") answer = Encoding.ASCII.GetBytes("ok");
                else { ctx.Response.StatusCode = 404; answer = new byte[0]; }
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
        }

        [Fact]
        public void DownloadCacheQueryAndServerChoice()
        {
            TrivialServerSelector trivial = new TrivialServerSelector();
            trivial.AddUrl("http://127.0.0.1:" + NetTestBase.FreePort() + "/");
            trivial.AddUrl("http://127.0.0.1:80/");
            trivial.StartCheck();
            Assert.Equal(1, trivial.BestServerNr);

            ServerSelector selector = new ServerSelector(new[] { IPAddress.Loopback });
            HttpFileDownloader downloader = new HttpFileDownloader(Path.Combine(root, "tmp"), 2, 2, null);
            try
            {
                bool? failed = null;
                downloader.Download(selector, "files/a.txt", root, null, (d, p, s, error) => failed = error, null);
                Assert.True(NetTestBase.WaitFor(() => failed != null));
                Assert.False(failed.Value);
                Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(root, "a.txt")));

                HttpFileCacheManager cache = new HttpFileCacheManager(selector, "/files/", Path.Combine(root, "cache"), downloader);
                List<FileState> states = new List<FileState>();
                for (int i = 0; i < 2; i++)
                {
                    int count = states.Count;
                    cache.GetFile("b.txt", null, (m, p, state, t) => states.Add(state), null);
                    Assert.True(NetTestBase.WaitFor(() => states.Count > count));
                }
                Assert.Equal(new[] { FileState.OKDownloaded, FileState.OKCache }, states.ToArray());
                Assert.Equal("content of b.txt", File.ReadAllText(Path.Combine(root, "cache", "b.txt")));

                object sum = null;
                new HttpQueryClient("127.0.0.1", 5000, 2).SendRemoteCall("calc", "Add", new object[] { 2, 3 }, (r, s, q, error) => sum = error ? "error" : r, null);
                Assert.True(NetTestBase.WaitFor(() => sum != null));
                Assert.Equal(5, sum);
            }
            finally { downloader.Dispose(); }
        }

        [Fact]
        public void EndHandlerAsksForTheSameFileAgain()
        {
            ServerSelector selector = new ServerSelector(new[] { IPAddress.Loopback });
            HttpFileDownloader downloader = new HttpFileDownloader(Path.Combine(root, "tmp"), 1, 2, null);
            try
            {
                int ends = 0;
                downloader.Download(selector, "files/a.txt", root, null, (d, p, s, error) =>
                {
                    ends++;
                    d.Download(selector, "files/a.txt", root, null, (d2, p2, s2, error2) => ends++, null);
                }, null);
                Assert.True(NetTestBase.WaitFor(() => ends == 2));
            }
            finally { downloader.Dispose(); }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(root, true);
        }
    }
}
