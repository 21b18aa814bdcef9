using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using System.Net;
using System.Diagnostics;

namespace Valvanix.BasecampBugReporter
{
    public class Basecamp
    {
		private const string ClientId = "YOUR_CLIENT_ID";
		private const string ClientSecret = "YOUR_CLIENT_SECRET";
		private const string RedirectUri = "https://reporter.example/auth.html";
		private const int AccountId = 1797142;

		private Authorization _auth;
		private Account _account;
		/// <summary>
		/// Stays null until Initialize runs; UploadAsync and CreateTodoAsync do nothing while it is
		/// null.
		/// </summary>
		private Task _initTask = null;

		private string _projectName;

		/// <summary>
		/// Keyed by project name and filled only for projects that are not archived.
		/// </summary>
		public Dictionary<string, Person[]> People { get; private set; }
		public Dictionary<string, TodoList[]> TodoLists { get; private set; }
		public Project CurrentProject { get; private set; }
		public Project[] Projects { get; private set; }
		public Person Me { get; private set; }

		public string AuthenticationError { get; private set; }
		public bool IsAuthenticated { get; private set; }

		public Basecamp(string projectName)
		{
			_projectName = projectName;

			People = new Dictionary<string, Person[]>();
			TodoLists = new Dictionary<string, TodoList[]>();
		}

		/// <summary>
		/// Only the first call starts initialization; later calls reuse the stored task.
		/// </summary>
		public void Initialize()
		{
			if (_initTask == null)
				_initTask = InitializeAsync(_projectName);
		}

		/// <summary>
		/// Returns at once if Initialize was never called.
		/// </summary>
		public void WaitForInitialization()
		{
			if (_initTask != null && !_initTask.IsCompleted)
				_initTask.Wait();
		}

		/// <summary>
		/// A project is accepted only if its Id matches an entry in Projects; the passed object
		/// becomes CurrentProject, not the stored entry.
		/// </summary>
		public void ChangeCurrentProject(Project p)
		{
			if (p == null)
				return;

			foreach (var project in Projects)
			{
				if (p.Id == project.Id)
				{
					CurrentProject = p;
					break;
				}
			}
		}

		public async Task InitializeAsync(string projectName)
		{
			IsAuthenticated = false;
			AuthenticationError = null;

			string authToken = null, refreshToken = null;
			DateTime expiration = DateTime.Now;

			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

			// The file holds the access token, then the refresh token, then an optional expiration
			// written with DateTime.ToBinary.
			string authFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valvanix", "BasecampBugReporter", "auth.txt");
			if (File.Exists(authFilePath))
			{
				var lines = File.ReadAllLines(authFilePath);
				if (lines.Length >= 2)
				{
					authToken = lines[0];
					refreshToken = lines[1];
					if (lines.Length >= 3)
					{
						long timestamp = 0;
						// If the third line is missing or does not parse, expiration keeps the
						// earlier DateTime.Now value, so the token is normally treated as expired
						// and refreshed.
						if (long.TryParse(lines[2], out timestamp))
						{
							expiration = DateTime.FromBinary(timestamp);
						}
					}
				}
			}

			// Only the access token is replaced; the cached refresh token is kept and written back
			// below.
			if (refreshToken != null && expiration < DateTime.Now)
			{
				authToken = BasecampApi.RefreshAsync(refreshToken, ClientId, ClientSecret).Result;
			}

			// With no token, the browser opens the authorization page and a modal dialog collects
			// the tokens; Cancel returns without setting AuthenticationError.
			if (authToken == null)
			{
				string url = string.Format("https://launchpad.37signals.com/authorization/new?type=user_agent&client_id={0}&redirect_uri={1}", ClientId, WebUtility.UrlEncode(RedirectUri));
				Process.Start(url);
				var authForm = new AuthorizationForm();
				authForm.TopMost = true;
				authForm.BringToFront();
				var result = authForm.ShowDialog();

				if (result == System.Windows.Forms.DialogResult.Cancel)
					return;

				authToken = authForm.AuthToken;
				refreshToken = authForm.RefreshToken;
			}

			{
				try
				{
					_auth = await BasecampApi.AuthorizeAsync(authToken);
					// A null authorization deletes the cached file so the next run prompts again;
					// deletion errors are ignored.
					if (_auth == null)
					{
						try
						{
							if (File.Exists(authFilePath))
								File.Delete(authFilePath);
						}
						catch { }
					}
				}
				catch (Exception ex)
				{
					AuthenticationError = "Basecamp Authorization failed: \n\n" + ex;
				}

				if (_auth == null)
				{
					return;
				}

				Directory.CreateDirectory(Path.GetDirectoryName(authFilePath));
				// Rewrites the cache in the format read above, taking the expiration from the
				// authorization response.
				File.WriteAllLines(authFilePath, new string[] { authToken, refreshToken, _auth.Expiration.ToBinary().ToString() });

				_account = _auth.Accounts.FirstOrDefault(a => a.Id == AccountId);
				if (_account == null)
				{
					AuthenticationError = "Unable to authorize account " + AccountId;
					
					return;
				}

				Projects = await BasecampApi.ProjectsAsync(_auth, _account);

				// The project is matched by exact name.
				CurrentProject = Projects.FirstOrDefault(p => p.Name == projectName);
				if (CurrentProject == null)
				{
					AuthenticationError = "Unable to authorize project " + projectName;
					return;
				}

				var tempProjects = new List<Project>();

				// Both lists are filled in the same order as tempProjects, so one index covers all
				// three.
				List<Task<TodoList[]>> todoTasks = new List<Task<TodoList[]>>();
				List<Task<Person[]>> peopleTasks = new List<Task<Person[]>>();
				for (int i = 0; i < Projects.Length; ++i)
				{
					var project = Projects[i];

					if (project.Archived)
						continue;

					todoTasks.Add(BasecampApi.TodoListsAsync(_auth, project));
					peopleTasks.Add(BasecampApi.PeopleAsync(_auth, project));

					tempProjects.Add(project);
				}

				Task.WaitAll(todoTasks.ToArray());
				Task.WaitAll(peopleTasks.ToArray());

				// taskIndex moves only past non-archived projects, the same ones that got tasks;
				// for [A, B archived, C], tasks 0 and 1 map to A and C.
				int taskIndex = 0;
				for (int i = 0; i < Projects.Length; ++i)
				{
					string projectNameI = Projects[i].Name;
					if (Projects[i].Archived)
						continue;

					TodoLists[projectNameI] = todoTasks[taskIndex].Result;
					People[projectNameI] = peopleTasks[taskIndex].Result;
					++taskIndex;
				}

				// Projects is narrowed only after the loop above, because that loop indexes the
				// full array.
				Projects = tempProjects.ToArray();

				// The signed-in user is found by identity name among the current project's people.
				Me = People[CurrentProject.Name].FirstOrDefault(person => person.Name == _auth.Identity.Name);
				if (Me == null)
				{
					AuthenticationError = "Unable to authorize identity " + _auth.Identity.Name;
					return;					
				}

				IsAuthenticated = true;
			}
		}

		/// <summary>
		/// Returns null if Initialize was never called or if the upload throws.
		/// </summary>
		public async Task<Attachment> UploadAsync(Stream stream, int fileSize, string contentType, CancellationToken cancellationToken)
		{
			if (_initTask == null)
				return null;

			await _initTask;

			try
			{
				return await BasecampApi.CreateAttachmentAsync(_auth, _account, stream, fileSize, contentType, cancellationToken);
			}
			catch
			{
				return null;
			}
		}

		public async Task CreateTodoAsync(string todoListName, string assigneeName, string[] lines, string[] taggedPeople, Attachment[] attachments, CancellationToken cancellationToken)
		{
			if (_initTask == null)
				return;

			await _initTask;

			var todoList = TodoLists[CurrentProject.Name].FirstOrDefault(t => t.Name == todoListName);

			// The first person is the default assignee; when names repeat, the last match wins.
			var assignee = People[CurrentProject.Name][0];
			foreach (var p in People[CurrentProject.Name])
			{
				if (p.Name == assigneeName)
				{
					assignee = p;
				}
			}
			// Tagged names that match nobody are dropped.
			var tagged = taggedPeople.Select(t => People[CurrentProject.Name].FirstOrDefault(p => p.Name == t)).Where(taggedPerson => taggedPerson != null).ToArray();

			if (lines.Length == 0)
			{
				throw new Exception("The first line of this bug report cannot be left blank. Please use this space to fill-in the bug title.");
			}

			var title = lines[0];
			if (string.IsNullOrEmpty(title))
			{
				throw new Exception("The first line of this bug report cannot be left blank. Please use this space to fill-in the bug title.");
			}

			// Lines after the title are joined with Environment.NewLine; ["Crash", "step 1", "step
			// 2"] gives title "Crash" and a two-line body.
			var body = lines.Length > 1 ? string.Join(Environment.NewLine, lines, 1, lines.Length - 1) : "";

			var success = await BasecampApi.CreateTodoAsync(_auth, todoList, title, body, assignee, tagged, cancellationToken, attachments);
			if (!success)
			{
				// API failures are raised with the message from BasecampApi.LastError.
				throw new Exception(BasecampApi.LastError);
			}
		}

		/// <summary>
		/// Returns an empty string for a null form; otherwise returns the path of a PNG saved under
		/// the user's Documents folder in Saved Games\appName\Screenshots.
		/// </summary>
		public static string TakeScreenshot(Form form, string screenshotPrefix, string appName)
        {
			if (form == null)
				return "";

			// The hyphen and underscore separators keep the name free of characters that file
			// names cannot hold; the time uses a 12-hour clock with an AM/PM designator.
			string timestamp = DateTime.Now.ToString("yyyy-MM-dd_h-mm-ss_tt");
			string filename = screenshotPrefix + "_" + timestamp + ".png";

			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Saved Games", appName, "Screenshots");
			string path = Path.Combine(dir, filename);

			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			System.Drawing.Size size = form.Bounds.Size;

			// Support HiDPI screens by calculating the correct screen resolution using Win32 API.
			Screen screen = Screen.FromControl(form);
			IntPtr screenDc = NativeMethods.CreateDCA(null, screen.DeviceName, null, IntPtr.Zero);
			int DESKTOPVERTRES = NativeMethods.GetDeviceCaps(screenDc, (int) DeviceCaps.DESKTOPVERTRES);
			int DESKTOPHORZRES = NativeMethods.GetDeviceCaps(screenDc, (int) DeviceCaps.DESKTOPHORZRES);
			Rectangle screenArea = Screen.GetWorkingArea(form);
			NativeMethods.DeleteDC(screenDc);
			// Scale is physical pixels over logical pixels; 3840 over 1920 gives 2.0, so a form at
			// Left 100 with Width 800 maps to x 200 and width 1600.
			float hiDpiWidthScale = (float) DESKTOPHORZRES / (float) screen.Bounds.Width;
			float hiDpiHeightScale = (float) DESKTOPVERTRES / (float) screen.Bounds.Height;
			// Scaled coordinates are clamped so they are never less than the screen's origin.
			int x = (int) Math.Max(Math.Ceiling(hiDpiWidthScale * form.Bounds.Left), screen.Bounds.Location.X);
			int y = (int) Math.Max(Math.Ceiling(hiDpiHeightScale * form.Bounds.Top), screen.Bounds.Location.Y);
			int width = (int) Math.Ceiling(hiDpiWidthScale * form.Bounds.Size.Width);
			int height = (int) Math.Ceiling(hiDpiHeightScale * form.Bounds.Size.Height);
			size = new System.Drawing.Size(width, height);

			using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					// Copies the scaled rectangle from the screen into the bitmap, starting at the
					// bitmap's top-left corner.
					g.CopyFromScreen(new System.Drawing.Point(x, y), System.Drawing.Point.Empty, size);
				}

				bitmap.Save(path, ImageFormat.Png);
			}

			return path;
		}
	}
}
