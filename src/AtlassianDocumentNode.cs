/*
 * Models a tree of typed document nodes that Newtonsoft.Json serializes into the
 * type/attrs/content/text/marks shape, leaving out null fields. The constructor allocates only the
 * collections a node's type uses. The AddInlineContent helpers append text, link and hard-break
 * children to a container node. ConvertToPlainText walks the finished tree depth-first to flatten
 * it into a StringBuilder.
 */
namespace Valvanix
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class AtlassianDocumentNode
    {
        [JsonProperty("type")]
        public string Type;
        [JsonProperty("attrs", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Attrs;
        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public List<AtlassianDocumentNode> Content;
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text;
        [JsonProperty("marks", NullValueHandling = NullValueHandling.Ignore)]
        public List<AtlassianDocumentNodeMark> Marks;

        public AtlassianDocumentNode(string type)
        {
            this.Type = type;

            // Each type gets only its own collections, so unused members stay null and are dropped
            // from the JSON: containers get Content, text nodes get Marks, and emoji, hardBreak
            // and mention get neither.
            switch (type)
            {
                default:
                    this.Content = new List<AtlassianDocumentNode>();
                    break;

                case "codeBlock":
                    this.Attrs = new Dictionary<string, string>();
                    // Every code block starts with this language attribute, and because Attrs is
                    // public a caller can replace the value afterwards.
                    this.Attrs["language"] = "c++";
                    this.Content = new List<AtlassianDocumentNode>();
                    break;

                case "text":
                    this.Marks = new List<AtlassianDocumentNodeMark>();
                    break;

                case "emoji":
                case "hardBreak":
                case "mention":
                    break;
            }
        }

        /// <summary>
        /// Children can only be added to nodes whose constructor created Content, which means
        /// containers and code blocks, not text or leaf nodes.
        /// </summary>
        public void AddInlineContentText ( string text )
        {
            var content = new AtlassianDocumentNode("text");
            content.Text = text;
            this.Content.Add ( content );
        }

        public void AddInlineContentLink ( string url, string linkTitle )
        {
            var content = new AtlassianDocumentNode("text");
            var mark = new AtlassianDocumentNodeMark("link");
            mark.Attributes = new Dictionary<string, string>();
            mark.Attributes["title"] = linkTitle;
            mark.Attributes["href"] = url;
            // The visible text is the title, and the URL lives only in the link mark's href
            // attribute.
            content.Text = linkTitle;
            content.Marks.Add ( mark );
            this.Content.Add ( content );                
        }

        public void AddInlineContentHardBreak ()
        {
            var node = new AtlassianDocumentNode("hardBreak");
            this.Content.Add ( node );
        }

        public void ConvertToPlainText ( StringBuilder builder )
        {
            switch ( this.Type )
            {
                // Containers recurse into their children in order, so a paragraph holding text
                // "a", a hard break and text "b" yields "a", a newline, then "b".
                default:
                {
                    foreach ( var node in this.Content )
                    {
                        node.ConvertToPlainText ( builder );
                    }
                    break;
                }

                case "hardBreak":
                {
                    builder.Append ( Environment.NewLine );
                    break;
                }

                // Emoji and mention nodes have no Content and no Text, so they give nothing.
                case "emoji":
                case "mention":
                    break;

                case "text":
                {
                    builder.Append ( this.Text );
                    break;
                }
            }
        }
    }
}
