/*
 * Builds a paragraph node from text, a link, a hard break and an emoji, then checks both its
 * plain-text form and its JSON serialization against fixed expected strings.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace Valvanix.Tests
{
    public class AtlassianDocumentNodeTests
    {
        [Fact]
        public void ParagraphGivesPlainTextAndJson()
        {
            var paragraph = new AtlassianDocumentNode("paragraph");
            paragraph.AddInlineContentText("Crash in ");
            paragraph.AddInlineContentLink("https://example.com/log", "the log");
            paragraph.AddInlineContentHardBreak();
            paragraph.AddInlineContentText("end");
            // A node of an unknown kind, added straight to Content, is expected to add nothing to
            // the plain text but to serialize as its type alone.
            paragraph.Content.Add(new AtlassianDocumentNode("emoji"));

            var builder = new StringBuilder();
            paragraph.ConvertToPlainText(builder);
            // Only the link's text reaches plain text, not its href, and the hard break becomes
            // Environment.NewLine.
            Assert.Equal("Crash in the log" + Environment.NewLine + "end", builder.ToString());

            // Text nodes carry an empty marks array, the link's text holds one link mark whose
            // attrs repeat its title and href, and the hardBreak and emoji nodes carry only their
            // type.
            Assert.Equal(
                "{\"type\":\"paragraph\",\"content\":[" +
                "{\"type\":\"text\",\"text\":\"Crash in \",\"marks\":[]}," +
                "{\"type\":\"text\",\"text\":\"the log\",\"marks\":[{\"type\":\"link\",\"attrs\":{\"title\":\"the log\",\"href\":\"https://example.com/log\"}}]}," +
                "{\"type\":\"hardBreak\"}," +
                "{\"type\":\"text\",\"text\":\"end\",\"marks\":[]}," +
                "{\"type\":\"emoji\"}]}",
                JsonConvert.SerializeObject(paragraph));
        }
    }
}
