using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;

namespace Valvanix
{
    public class AtlassianDocumentNode
    {
        [JsonProperty("type")] public string Type;
        [JsonProperty("attrs", NullValueHandling = NullValueHandling.Ignore)] public Dictionary<string, string> Attrs;
        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)] public List<AtlassianDocumentNode> Content;
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)] public string Text;
        [JsonProperty("marks", NullValueHandling = NullValueHandling.Ignore)] public List<AtlassianDocumentNodeMark> Marks;

        public AtlassianDocumentNode(string type)
        {
            Type = type;
            // The set of collections created here fixes each node's JSON shape. Members left null
            // are omitted, so emoji, hardBreak and mention nodes carry only their type.
            switch (type)
            {
                case "text":
                    this.Marks = new List<AtlassianDocumentNodeMark>();
                    break;
                case "codeBlock":
                    this.Attrs = new Dictionary<string, string>();
                    // Every code block is tagged with the "c++" language, whatever it holds.
                    this.Attrs["language"] = "c++";
                    this.Content = new List<AtlassianDocumentNode> ();
                    break;
                case "emoji":
                case "hardBreak":
                case "mention":
                    break;
                default:
                    this.Content = new List<AtlassianDocumentNode>();
                    break;
            }
        }

        public void AddInlineContentText(string text)
        {
            var node = new AtlassianDocumentNode("text");
            node.Text = text;
            this.Content.Add(node);
        }

        public void AddInlineContentLink(string url, string linkTitle)
        {
            var childNode = new AtlassianDocumentNode("text");
            var mark = new AtlassianDocumentNodeMark("link");

            mark.Attributes = new Dictionary<string, string>();
            mark.Attributes["title"] = linkTitle;
            mark.Attributes["href"] = url;

            // The title becomes the visible text and the URL lives only in the mark, so plain-text
            // output shows the title, not the URL.
            childNode.Text = linkTitle;
            childNode.Marks.Add(mark);

            this.Content.Add(childNode);
        }

        public void AddInlineContentHardBreak()
        {
            var node = new AtlassianDocumentNode("hardBreak");
            this.Content.Add(node);
        }

        /// <summary>
        /// Walks the tree depth first, appending text in document order. Marks are dropped.
        /// </summary>
        public void ConvertToPlainText(StringBuilder builder)
        {
            switch (this.Type)
            {
                case "hardBreak":
                    builder.Append(Environment.NewLine);
                    break;
                case "text":
                    builder.Append(this.Text); 
                    break;
                default:
                    // Containers add no separator of their own; line breaks come only from
                    // hardBreak nodes.
                    foreach (var child in this.Content)
                    {
                        child.ConvertToPlainText(builder);
                    }
                    break;
            }
        }
    }

    public class AtlassianDocumentNodeMark
    {
        [JsonProperty("type")] public string Type;
        [JsonProperty("attrs", NullValueHandling = NullValueHandling.Ignore)] public Dictionary<string, string> Attributes;
        public AtlassianDocumentNodeMark(string type)
        {
            this.Type = type;
        }
    }
}
