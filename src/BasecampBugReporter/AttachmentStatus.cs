using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Valvanix.BasecampBugReporter
{
    public class AttachmentStatus
    {
        public Stream Stream;
        public Task<Attachment> UploadTask = null;

        private CancellationTokenSource _source;
        private bool _cancellationInProgress = false;

        /// <summary>
        /// Path to the file this AttachmentStatus is for.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Name of the file this AttachmentStatus is for.
        /// </summary>
        public string FileName => Path.GetFileName(FilePath);

        /// <summary>
        /// Size of the file this AttachmentStatus is for.
        /// </summary>
        public long FileSize { get; private set; }

        /// <summary>
        /// Mime type of the file this AttachmentStatus is for.
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// In case we need to trim attachment e.g., logs. 0 = as much as you have in the file
        /// </summary>
        public long MaxSize { get; private set; }

        /// <summary>
        /// In case we need to trim attachment e.g., logs. true = show the tail of this file, i.e., the last MaxSize bytes, false = show the head of the file, i.e., the first MaxSize bytes
        /// </summary>
        public bool Tail { get; private set; }

        /// <summary>
        /// Does the file need trimming?
        /// </summary>
        public bool IsLogFile { get; private set; }

        /// <summary>
        /// Indicates if the upload should constently wait until the file is no longer in use before starting to upload it.
        /// </summary>
        public bool WaitUntilAvailable { get; private set; } = false;

        /// <summary>
        /// Constructs AttachmentStatus to prepare a file for upload.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="maxSize">Used to decide if the file needs trimming.</param>
        /// <param name="tail">Used if the file needs trimming. If true the file will be trimmed from the end, if false from the front</param>
        public AttachmentStatus(string filePath, int maxSize = 0, bool tail = true)
        {
            FilePath = System.IO.Path.GetFullPath(filePath);
            // Any extension ending in "log" counts as a log and can be trimmed; the check is
            // case-sensitive.
            IsLogFile = Path.GetExtension(filePath).EndsWith("log");
            FileSize = ( new FileInfo(FilePath) ).Length;
            ContentType = MimeMapping.GetMimeMapping(FileName);
            MaxSize = maxSize;
            Tail = tail;
            // The int.MaxValue/head combination turns on waiting for exclusive access; it is never
            // used as a size limit.
            WaitUntilAvailable = maxSize == int.MaxValue && !tail;
        }

        /// <summary>
        /// Builds an attachment from bytes already in memory; name is used as FilePath and FileName
        /// without touching the disk, and trimming is always off.
        /// </summary>
        public AttachmentStatus(string name, byte[] data, string contentType)
        {
            FilePath = name;
            Data = data;
            IsLogFile = false;
            FileSize = data.Length;
            ContentType = contentType;
            MaxSize = 0;
            Tail = false;
            WaitUntilAvailable = false;
        }

        private object locker = new object();

        /// <summary>
        /// Optional override to upload the raw data e.g., instead of reading FilePath.
        /// </summary>
        public byte[] Data { get; private set; } = null;

        /// <summary>
        /// Replaces the upload content with the stream's bytes; FileSize follows the new length.
        /// </summary>
        public void SetData(System.IO.MemoryStream ms)
        {
            Data = ms.ToArray();
            FileSize = Data.Length;
        }

        /// <summary>
        /// Reads the file from disc into memory (or uses the raw bytes) and uploads the content with basecamp.UploadAsync().
        /// </summary>
        /// <param name="basecamp">Service the content is uploaded to.</param>
        public void Upload(Basecamp basecamp)
        {
            Stopwatch uploadWatch = Stopwatch.StartNew();
            MemoryMappedFile memoryMappedFile = null;
            MemoryMappedViewStream viewStream = null;
            try
            {
                _source = new CancellationTokenSource();

                Stopwatch fileWatch = Stopwatch.StartNew();
                long sizeToUpload = FileSize;
                // maxSize == int.MaxValue with tail false asks for an exclusive open, retried
                // every 50 ms until no other process holds the file. Any IO error other than a
                // sharing violation ends the wait and is logged by the outer catch.
                if (WaitUntilAvailable)
                {
                    // A stream left from an earlier upload is closed, so only a new open ends the wait.
                    if (Stream != null) Stream.Close();
                    Stream = null;
                    while (true)
                    {
                        try
                        {
                            Stream = File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                        }
                        catch (IOException ex)
                        {
                            Console.WriteLine("The file could not be read:");
                            Console.WriteLine(ex.Message);
                            // HRESULT that Windows gives for a file already opened by another
                            // process; only this error means keep waiting.
                            const int ERROR_SHARING_VIOLATION = unchecked((int) 0x80070020);
                            if (ex.HResult != ERROR_SHARING_VIOLATION) throw;
                        }

                        StringBuilderLog.Log($"WaitUntilAvailable, Open {FilePath} and copy to memory. MaxSize = {MaxSize}, Tail = {Tail}, FilePath = {FilePath}");

                        if ( Stream != null )
                        {
                            // Type and size are read again once the file is open, since the file
                            // may have changed during the wait.
                            ContentType = MimeMapping.GetMimeMapping(FileName);
                            FileSize = (new FileInfo(FilePath)).Length;
                            sizeToUpload = FileSize;
                            break;
                        }
                        Thread.Sleep( TimeSpan.FromMilliseconds(50) );
                    }
                }
                else if (Data == null || (Data != null && Data.Length == 0))
                {
                    StringBuilderLog.Log($"Open {FilePath} and copy to memory. MaxSize = {MaxSize}, Tail = {Tail}, FilePath = {FilePath}");
                    FileStream fs = File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    this.Stream = fs;
                    if ( IsLogFile && MaxSize != 0 && Tail )
                    {
                        FileSize = (new FileInfo(FilePath)).Length;
                        sizeToUpload = Math.Min(FileSize, MaxSize);
                        // Large tailed logs are mapped instead of copied, so the trim below reads
                        // straight from the file; the mapping owns fs, and the view and the
                        // mapping are disposed after the upload, closing fs.
                        memoryMappedFile = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, leaveOpen: false);
                        // The view covers FileSize as measured just above, so bytes appended to
                        // the log after this point are not part of the upload.
                        Stream = viewStream = memoryMappedFile.CreateViewStream(0, FileSize, MemoryMappedFileAccess.Read);
                    }
                    else
                    {
                        if (MaxSize != 0 && Tail)
                        {
                            sizeToUpload = Math.Min(FileSize, MaxSize);
                            // A tailed non-log file is read starting MaxSize bytes before its end;
                            // sizeToUpload is capped at FileSize so the seek never goes before the
                            // start.
                            this.Stream.Seek(-sizeToUpload, SeekOrigin.End);
                        }
                        FileSize = (new FileInfo(FilePath)).Length;
                        MemoryStream memoryStream = new MemoryStream();
                        // Copies one byte at a time until the length just re-read is reached, so
                        // growth after the FileInfo call is ignored; afterwards FileSize becomes
                        // the number of bytes actually copied.
                        // A file cut short meanwhile ends the copy at its end.
                        int b;
                        while (this.Stream.Position<this.FileSize && (b = this.Stream.ReadByte()) != -1)
                        {
                            memoryStream.WriteByte((byte)b);
                        }

                        this.FileSize = memoryStream.Position;
                        this.Stream.Close();
                        this.Stream = memoryStream;
                        this.Stream.Flush();
                        this.Stream.Position = 0;
                    }
                }
                else
                {
                    StringBuilderLog.Log($"Copy Data array to memory. MaxSize = {MaxSize}, Tail = {Tail}, FilePath = {FilePath}");
                    Stream = new MemoryStream();
                    Stream.Write(Data, 0, Data.Length);
                    Stream.Seek(0, SeekOrigin.Begin);
                }
                fileWatch.Stop();

                StringBuilderLog.Log("Upload( {0} ) filePrepTime took {1} sec", this.FileName, Convert.ToString(fileWatch.ElapsedMilliseconds / 1000.0));

                StringBuilderLog.Log($"Upload: {FilePath}, {FileSize} bytes, {sizeToUpload} bytes to read, MaxSize = {MaxSize}, Tail = {Tail}, FilePath = {FilePath}");

                // Trim only log files larger than MaxSize: the result is the first 1000 lines, a
                // blank line, a rule of 200 '=' characters, two newlines, then the tail. For
                // example, a 10 MB log with MaxSize 1 MB gives roughly 1 MB of tail plus the head
                // and the 203-byte separator.
                if ( IsLogFile && MaxSize != 0 && FileSize > MaxSize )
                {
                    StringBuilderLog.Log($"Preserving first {1000} lines of {FilePath}");

                    Stopwatch logTrimWatch = Stopwatch.StartNew();
                    // The kept tail is at most MaxSize, whether the log was read head or tail.
                    sizeToUpload = Math.Min(sizeToUpload, MaxSize);
                    long bytesWritten = 0;
                    MemoryStream copy = new MemoryStream(4096); // Stream for trimmed copy of the stream
                    Stream.Seek(0, SeekOrigin.Begin);

                    StreamReader reader = new StreamReader(Stream);
                    for (int i = 0; i < 1000; ++i )
                    {
                        string line = reader.ReadLine();
                        if (line == null) break;
                        // Lines are re-encoded as UTF-8 and always end in '\n', so "\r\n" endings
                        // in the head become "\n" and bytesWritten may differ from the source byte
                        // count.
                        byte[] lineBytes = System.Text.Encoding.UTF8.GetBytes(line.ToCharArray());
                        copy.Write(lineBytes, 0, lineBytes.Length);
                        copy.WriteByte((byte)'\n');
                        bytesWritten += lineBytes.Length + 1;
                    }
                    reader = null;
                    copy.WriteByte((byte)'\n');
                    bytesWritten += 1;

                    for ( int i = 0; i < 200; ++i )
                    {
                        copy.WriteByte((byte)'=');
                        bytesWritten += 1;
                    }
                    copy.WriteByte((byte)'\n');
                    copy.WriteByte((byte)'\n');
                    bytesWritten += 2;

                    // Jump back to where the kept tail begins; sizeToUpload is at most MaxSize
                    // here, so with FileSize 10,000 and MaxSize 4,000 this seeks to offset 6,000.
                    Stream.Seek(-sizeToUpload, SeekOrigin.End);

                    StringBuilderLog.Log("Upload( {0} ) logTrimWatch(1) took {1} sec", this.FileName, Convert.ToString(logTrimWatch.ElapsedMilliseconds / 1000.0));

                    // case #1344762 - continue byte-by-byte until we find a new line
                    logTrimWatch.Restart();

                    // Walk back from the tail start to the previous '\n' so the kept tail begins
                    // on a whole line; each step back grows sizeToUpload by one byte. The walk
                    // stops at position 1 at the latest, so a file with no newline before the tail
                    // keeps everything from its start.
                    int c = Stream.ReadByte();
                    ++sizeToUpload;
                    while (Stream.Position >= 2 && c != '\n')
                    {
                        this.Stream.Seek(-2, SeekOrigin.Current);
                        c = this.Stream.ReadByte();
                        ++sizeToUpload;
                    }
                    // Step back over the last byte read so the copy below starts at the newline
                    // found, or at the byte where the walk stopped.
                    this.Stream.Seek(-1, SeekOrigin.Current);
                    logTrimWatch.Restart();
                    StringBuilderLog.Log("Upload( {0} ) logTrimWatch(2) took {1} sec", this.FileName, Convert.ToString(logTrimWatch.ElapsedMilliseconds / 1000.0));

                    // Copy the last 'sizeToUpload' bytes from 'this.Stream' to 'copy'
                    long bytesToCopy = sizeToUpload;
                    byte[] buffer = new byte[4096];
                    while (bytesToCopy > 0)
                    {
                        long oldPosition = this.Stream.Position;
                        int bytesRead = this.Stream.Read(buffer, 0, buffer.Length);
                        // Never copy more than the bytes still owed for the tail, even when a full
                        // buffer was read.
                        bytesRead = (int)Math.Min(bytesRead, bytesToCopy);
                        if (bytesRead > 0)
                        {
                            copy.Write(buffer, 0, bytesRead);
                            bytesToCopy -= bytesRead;
                            bytesWritten += bytesRead;
                        }
                        else
                        {
                            StringBuilderLog.Log($"Log trim done! bytesWritten = {bytesWritten}, copy.Positon = {copy.Position}, Stream.Position = {this.Stream.Position}, Stream.Length = {this.Stream.Length}");
                            // Reaching the end before bytesToCopy hits zero is the normal way out,
                            // because the newline walk adds a byte or two beyond the real tail;
                            // cut the copy to the bytes counted so far.
                            copy.SetLength(bytesWritten);
                            break;
                        }
                    }
                    logTrimWatch.Stop();

                    StringBuilderLog.Log("Upload( {0} ) logTrimWatch(3) took {1} sec", this.FileName, Convert.ToString(logTrimWatch.ElapsedMilliseconds / 1000.0));

                    MaxSize = bytesWritten; // don't need any info beyond the header, right?

                    copy.Seek(0, SeekOrigin.Begin);
                    Stream = copy;

                    // Upload the Stream to the server; we're done!
                    Stopwatch networkWatch = Stopwatch.StartNew();

                    // Blocks until the upload finishes. A faulted task is only logged, with the
                    // service's last error; the exception does not leave this method.
                    // An upload that gives back no attachment is logged the same way.
                    UploadTask = basecamp.UploadAsync(copy, (int)bytesWritten, ContentType, _source.Token);
                    if (UploadTask == null)
                    {
                        StringBuilderLog.Log("Attachment upload task was null for file '{0}'", FileName);
                        StringBuilderLog.LogNoFormatting("           failed with: " + BasecampApi.LastError + BasecampApi.LastErrorDetails);
                    }
                    else    // Force the uploading of the data to complete before we continue?
                    {
                        UploadTask.Wait();

                        if (UploadTask.IsFaulted || UploadTask.Result == null)
                        {
                            StringBuilderLog.Log("Attachment upload faulted for file '{0}'", FileName);
                            StringBuilderLog.LogNoFormatting("           failed with: " + BasecampApi.LastError + BasecampApi.LastErrorDetails);
                        }
                    }

                    networkWatch.Stop();

                    StringBuilderLog.Log("Upload( {0} ) networkTime(1) took {1} sec", this.FileName, Convert.ToString(networkWatch.ElapsedMilliseconds / 1000.0));
                }
                else
                {
                    Stopwatch networkWatch = Stopwatch.StartNew();

                    UploadTask = basecamp.UploadAsync(Stream, (int)FileSize, ContentType, _source.Token);
                    if (UploadTask == null)
                    {
                        StringBuilderLog.Log("Attachment upload task was null for file '{0}'", FileName);
                        StringBuilderLog.LogNoFormatting("           failed with: " + BasecampApi.LastError + BasecampApi.LastErrorDetails);
                    }
                    else    // Force the uploading of the data to complete before we continue?
                    {
                        UploadTask.Wait();

                        if (UploadTask.IsFaulted || UploadTask.Result == null)
                        {
                            StringBuilderLog.Log("Attachment upload faulted for file '{0}'", FileName);
                            StringBuilderLog.LogNoFormatting("           failed with: " + BasecampApi.LastError + BasecampApi.LastErrorDetails);
                        }
                    }

                    networkWatch.Stop();
                    StringBuilderLog.Log("Upload( {0} ) networkTime(2) took {1} sec", this.FileName, Convert.ToString(networkWatch.ElapsedMilliseconds / 1000.0));
                }
            }
            catch (IOException ex)
            {
                StringBuilderLog.Log("IOException occurred in Upload(), file {0}, reason: {1}", FilePath, ex.Message);
            }
            catch (Exception ex)
            {
                StringBuilderLog.Log("Exception occurred in Upload(), file {0}, reason: {1} {2}", FilePath, ex.Message, ex.StackTrace);
            }
            // Disposed on every path, success or failure, once the upload has finished with the
            // mapped view.
            if (memoryMappedFile != null)
            {
                if (viewStream != null) viewStream.Dispose();
                memoryMappedFile.Dispose();
            }
            uploadWatch.Stop();

            StringBuilderLog.Log("Upload( {0} ) took {1} sec", this.FileName, Convert.ToString(uploadWatch.ElapsedMilliseconds / 1000.0));
        }

        /// <summary>
        /// async void: callers cannot await the cancel or see its errors. The flag lets only one
        /// cancel run at a time; a call while one is in progress returns at once.
        /// </summary>
        public async void CancelUpload()
        {
            lock ( locker )
            {
                if (_cancellationInProgress)
                {
                    // No need to cancel upload that was already cancelled.
                    return;
                }

                // Attachment is not being uploaded, there's nothing to cancel.
                if (UploadTask == null)
                {
                    return;
                }

                _cancellationInProgress = true;

                try
                {
                    // Cancel can throw if the source was already disposed, and that case is
                    // ignored on purpose.
                    _source.Cancel();
                }
                catch
                {
                }
            }

            // Throws task's exception if task was not cancelled, but just faulted.
            try
            {
                // Waiting for the task lets it release the stream before it is closed below; any
                // cancellation or fault is swallowed.
                await UploadTask;
            }
            catch (Exception)
            {
                ;
            }

            // Resets the state so a later Upload starts with a new token source.
            lock ( locker )
            {
                UploadTask = null;

                Stream.Close();
                Stream = null;

                _source.Dispose();
                _source = null;
                _cancellationInProgress = false;
            }
        }
    }
}
