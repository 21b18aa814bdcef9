using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Valvanix.BasecampBugReporter;
using Xunit;

namespace Valvanix.Tests
{
    public class BasecampTests
    {
        [Fact]
        public void SignInWithSavedTokenLoadsUnarchivedProjectsTheirListsAndPeople()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn("Game");

                Assert.True(basecamp.IsAuthenticated, basecamp.AuthenticationError);
                // Projects is compared in order, so the client must keep the order in which the
                // service lists them.
                Assert.Equal(new[] { "Game", "Tools" }, basecamp.Projects.Select(p => p.Name));
                Assert.Equal("Game", basecamp.CurrentProject.Name);
                Assert.Equal(new[] { "Game", "Tools" }, basecamp.TodoLists.Keys.OrderBy(k => k));
                Assert.Equal(new[] { "Bugs", "Crashes" }, basecamp.TodoLists["Game"].Select(l => l.Name));
                Assert.Equal(new[] { "Editor bugs" }, basecamp.TodoLists["Tools"].Select(l => l.Name));
                Assert.Equal(new[] { "Ann Lee", "Bob Ray" }, basecamp.People["Game"].Select(p => p.Name));
                Assert.Equal(new[] { "Ann Lee" }, basecamp.People["Tools"].Select(p => p.Name));
                // Id 9 comes back later as the fallback assignee and as the "person-9" mention
                // sgid.
                Assert.Equal(9, basecamp.Me.Id);
            }
        }

        [Fact]
        public void SignInRefreshesAnExpiredTokenDropsARefusedOneAndNamesAMissingProject()
        {
            using (var standIn = new StandIn())
            {
                // An expiration one minute in the past forces a refresh before loading.
                var refreshed = standIn.SignIn("Game", StandIn.AccessToken, DateTime.Now.AddMinutes(-1));
                Assert.True(refreshed.IsAuthenticated, refreshed.AuthenticationError);
                var saved = File.ReadAllLines(standIn.AuthFile);
                Assert.NotEqual(StandIn.AccessToken, saved[0]);
                Assert.Equal(StandIn.RefreshToken, saved[1]);
                // The third line of auth.txt is a DateTime in ToBinary form. After the refresh it
                // must fall about 14 days ahead.
                Assert.InRange(DateTime.FromBinary(long.Parse(saved[2])), DateTime.UtcNow.AddDays(13), DateTime.UtcNow.AddDays(15));

                // When the server refuses the token, the client is left unauthenticated and
                // auth.txt is deleted.
                var refused = standIn.SignIn("Game", "unknown-token");
                Assert.False(refused.IsAuthenticated);
                Assert.False(File.Exists(standIn.AuthFile));

                var missing = standIn.SignIn("No such game");
                Assert.False(missing.IsAuthenticated);
                Assert.Equal("Unable to authorize project No such game", missing.AuthenticationError);
            }
        }

        [Fact]
        public void ChangeCurrentProjectTakesOnlyListedProjects()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn("Game");

                basecamp.ChangeCurrentProject(basecamp.Projects.Single(p => p.Name == "Tools"));
                Assert.Equal("Tools", basecamp.CurrentProject.Name);

                // A project that is not in Projects is ignored, so CurrentProject stays on Tools.
                basecamp.ChangeCurrentProject(new Project { Id = 8, Name = "Old Game" });
                Assert.Equal("Tools", basecamp.CurrentProject.Name);
            }
        }

        [Fact]
        public async Task CreateTodoFilesTitleBodyAssigneeMentionsAndAttachments()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn("Game");
                byte[] bytes = Encoding.UTF8.GetBytes("crash dump");
                var attachment = await basecamp.UploadAsync(new MemoryStream(bytes), bytes.Length, "text/plain", CancellationToken.None);

                // The first line becomes the title. The remaining lines are HTML-escaped and
                // joined with <br>, so "a <b>" becomes "a &lt;b&gt;". "Ann Lee" becomes a person-9
                // mention and "Nobody" is dropped. The mentions come before the attachment tags.
                await basecamp.CreateTodoAsync("Crashes", "Bob Ray", new[] { "Crash on load", "a <b>", "c" }, new[] { "Ann Lee", "Nobody" }, new[] { attachment }, CancellationToken.None);

                var todo = standIn.Server.Todos.Last();
                Assert.Equal("Crash on load", (string) todo["content"]);
                Assert.Equal(4, (int) todo["todolist_id"]);
                Assert.Equal(new[] { 10 }, todo["assignee_ids"].Values<int>());
                Assert.Equal("a &lt;b&gt;<br>c<bc-attachment sgid=\"person-9\"></bc-attachment><bc-attachment sgid=\"" + attachment.AttachableSgid + "\"></bc-attachment>", (string) todo["description"]);

                await basecamp.CreateTodoAsync("Bugs", "Nobody", new[] { "Only a title" }, new string[0], new Attachment[0], CancellationToken.None);
                // An unknown assignee falls back to id 9, the signed-in user. A report with only a
                // title gives an empty description.
                Assert.Equal(new[] { 9 }, standIn.Server.Todos.Last()["assignee_ids"].Values<int>());
                Assert.Equal("", (string) standIn.Server.Todos.Last()["description"]);
            }
        }

        [Fact]
        public async Task CreateTodoThrowsForABlankTitleAndForATodoTheServiceRefuses()
        {
            using (var standIn = new StandIn())
            {
                var basecamp = standIn.SignIn("Game");

                foreach (var lines in new[] { new string[0], new[] { "", "body" } })
                {
                    // An empty array and an empty first line both throw. StartsWith leaves room
                    // for extra text after the fixed sentence.
                    var blank = await Assert.ThrowsAsync<Exception>(() => basecamp.CreateTodoAsync("Bugs", "Ann Lee", lines, new string[0], new Attachment[0], CancellationToken.None));
                    Assert.StartsWith("The first line of this bug report cannot be left blank.", blank.Message);
                }

                standIn.Server.Data["projects"][0]["todolists"][0].Remove();
                var refused = await Assert.ThrowsAsync<Exception>(() => basecamp.CreateTodoAsync("Bugs", "Ann Lee", new[] { "Title" }, new string[0], new Attachment[0], CancellationToken.None));
                Assert.Equal("404 Not Found", refused.Message);
                Assert.Empty(standIn.Server.Todos);
            }
        }
    }
}
