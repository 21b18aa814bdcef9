/*
 * Runs AttachmentStatus uploads and checks the bytes, name and content type that the server of
 * StandIn stored for them. The cases are whole files, a file cut short mid-copy, long logs trimmed
 * to head and tail, bytes given in memory, failure without sign-in, and a cancel mid-flight. Most
 * tests sign in first, then read back Server.Uploads under the sgid that the finished UploadTask
 * returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valvanix.BasecampBugReporter;
using Xunit;

namespace Valvanix.Tests
{
    public class AttachmentStatusTests
    {
        /// <summary>
        /// Blocks on UploadTask.Result, then looks up the bytes the server stored under that
        /// attachment's sgid; it throws if the upload gave null.
        /// </summary>
        private static byte[] Uploaded(StandIn standIn, AttachmentStatus status)
        {
            return standIn.Server.Uploads[status.UploadTask.Result.AttachableSgid].Bytes;
        }

        [Fact]
        public void PlainFileIsUploadedWholeWithItsContentType()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn();
                string path = Path.Combine(standIn.Folder, "notes.txt");
                File.WriteAllText(path, "Steps:\r\n1. Load the save\r\n");

                // Given only a path, the whole file goes up with a content type taken from the
                // .txt extension. CreateAttachmentAsync names it "attachment." plus the subtype,
                // hence "attachment.plain".
                var status = new AttachmentStatus(path);
                status.Upload(basecamp);

                var upload = standIn.Server.Uploads[status.UploadTask.Result.AttachableSgid];
                Assert.Equal(File.ReadAllBytes(path), upload.Bytes);
                Assert.Equal("text/plain", upload.ContentType);
                Assert.Equal("attachment.plain", upload.Name);

                // A file cut short while it is copied is uploaded as far as it went.
                string dump = Path.Combine(standIn.Folder, "crash.dmp");
                // Twenty million zero bytes keep the copy running long enough for the file to be
                // truncated under it.
                File.WriteAllBytes(dump, new byte[20000000]);
                var cut = new AttachmentStatus(dump);
                Task copying = Task.Run(() => cut.Upload(basecamp));
                // Waits up to 5 s until the upload's Stream is a FileStream that has started
                // reading, so the truncation lands mid-copy.
                Assert.True(SpinWait.SpinUntil(() => cut.Stream is FileStream file && file.Position > 0, 5000));
                using (var writer = File.Open(dump, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    writer.SetLength(0);
                Assert.True(copying.Wait(10000));
                // FileSize counts what was actually read, so it ends below the 20000000 bytes
                // first written.
                Assert.True(cut.FileSize < 20000000);
            }
        }

        [Fact]
        public void LongLogKeepsItsHeadAndTailAndOtherFilesTheirLastBytes()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn();
                // 1500 lines of 10 bytes: the tail of 2000 bytes starts on line 1300.
                string[] lines = Enumerable.Range(0, 1500).Select(i => "line " + i.ToString("D4")).ToArray();
                string log = Path.Combine(standIn.Folder, "game.log");
                File.WriteAllText(log, string.Join("\n", lines) + "\n");

                var trimmed = new AttachmentStatus(log, 2000);
                trimmed.Upload(basecamp);

                string expected = string.Join("\n", lines.Take(1000)) + "\n" + "\n" + new string('=', 200) + "\n\n"
                    + "\n" + string.Join("\n", lines.Skip(1300)) + "\n";
                Assert.Equal(expected, Encoding.UTF8.GetString(Uploaded(standIn, trimmed)));
                // The upload lets go of the log.
                File.Open(log, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();

                // With false as the third argument, this .log still comes out in the same
                // head-and-tail form.
                var head = new AttachmentStatus(log, 2000, false);
                head.Upload(basecamp);
                Assert.Equal(expected, Encoding.UTF8.GetString(Uploaded(standIn, head)));

                string dump = Path.Combine(standIn.Folder, "game.dmp");
                byte[] bytes = Enumerable.Range(0, 5000).Select(i => (byte) i).ToArray();
                File.WriteAllBytes(dump, bytes);

                // A file that is not a log keeps only its last 1000 bytes, here bytes 4000 to
                // 4999, with no head or separator.
                var tail = new AttachmentStatus(dump, 1000);
                tail.Upload(basecamp);

                Assert.Equal(bytes.Skip(4000), Uploaded(standIn, tail));
            }
        }

        [Fact]
        public void BytesGivenInMemoryAreUploadedInPlaceOfTheFile()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn();
                byte[] data = Encoding.UTF8.GetBytes("DxDiag report");

                // Bytes given with a name and content type are uploaded exactly as given.
                var given = new AttachmentStatus("dxdiag.txt", data, "text/plain");
                given.Upload(basecamp);
                Assert.Equal(data, Uploaded(standIn, given));

                string path = Path.Combine(standIn.Folder, "screenshot.png");
                File.WriteAllText(path, "not these bytes");
                var replaced = new AttachmentStatus(path);
                // SetData replaces the file's contents in the upload, while the content type still
                // follows the path's .png extension.
                replaced.SetData(new MemoryStream(data));
                replaced.Upload(basecamp);
                Assert.Equal(data, Uploaded(standIn, replaced));
                Assert.Equal("image/png", standIn.Server.Uploads[replaced.UploadTask.Result.AttachableSgid].ContentType);
            }
        }

        [Fact]
        public void UploadWithoutSignInLogsTheFailure()
        {
            // The failure message is read from Console.Out, so the test swaps it for a
            // StringWriter and restores it in finally even when an assertion throws.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                var status = new AttachmentStatus("crash.txt", new byte[] { 1, 2, 3 }, "text/plain");
                // A Basecamp that was never initialized has no sign-in, so the upload ends with a
                // null result instead of throwing.
                status.Upload(new Basecamp("Game"));
                Assert.Null(status.UploadTask.Result);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Attachment upload faulted for file 'crash.txt'", log.ToString());
        }

        [Fact]
        public void CancelUploadEndsAnUploadInFlight()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn();
                var status = new AttachmentStatus("big.bin", new byte[100000], "application/octet-stream");
                // A cancel before any upload leaves later cancels working.
                status.CancelUpload();
                Task upload;
                // The stand-in answers one request at a time under this lock, so holding it keeps
                // the upload waiting for an answer.
                lock (standIn.Server.Data)
                {
                    upload = Task.Run(() => status.Upload(basecamp));
                    // Waits until the upload has begun, then gives it 200 ms more to get under way
                    // before the cancel.
                    Assert.True(SpinWait.SpinUntil(() => status.UploadTask != null, 5000));
                    Thread.Sleep(200);
                    status.CancelUpload();
                    // The upload returns while the lock is still held, so the cancel ends it with
                    // no answer from the server.
                    Assert.True(upload.Wait(5000));
                }
                // After a cancel, UploadTask returns to null and Stream is released.
                Assert.True(SpinWait.SpinUntil(() => status.UploadTask == null, 5000));
                Assert.Null(status.Stream);
            }
        }
    }
}
