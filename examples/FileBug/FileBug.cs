// Example: files a bug report on Basecamp as a caller of the library does.
// FileBug <project> <to-do list> <assignee> <report file> [file ...]
// The report's first line is the bug's title, the rest its body; each file is attached, long logs trimmed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Valvanix.BasecampBugReporter;

namespace Valvanix.Examples
{
    public static class FileBug
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: FileBug <project> <to-do list> <assignee> <report file> [file ...]");
                return 2;
            }

            var basecamp = new Basecamp(args[0]);
            basecamp.Initialize();
            basecamp.WaitForInitialization();
            if (!basecamp.IsAuthenticated)
            {
                Console.Error.WriteLine(basecamp.AuthenticationError ?? "Not signed in to Basecamp.");
                return 1;
            }

            var attachments = new List<Attachment>();
            for (int i = 4; i < args.Length; ++i)
            {
                var status = new AttachmentStatus(args[i], 1024 * 1024);
                status.Upload(basecamp);
                if (status.UploadTask?.Result != null)
                    attachments.Add(status.UploadTask.Result);
            }

            try
            {
                basecamp.CreateTodoAsync(args[1], args[2], File.ReadAllLines(args[3]), new string[0], attachments.ToArray(), CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            Console.WriteLine("Filed the bug in {0} / {1} with {2} attachment(s).", args[0], args[1], attachments.Count);
            return 0;
        }
    }
}
