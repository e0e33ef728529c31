/*
 * Turns receipt XML into an HTML fragment, alongside the container that carries a receipt template
 * and its values. The static ToHtml creates a converter that walks the top-level nodes of the root
 * element and passes each to GetNodeHtml. That method HTML-encodes text, or asks GetTagBuilder for
 * the tag matching an element and recurses into the element's first child. HtmlTagBuilder collects
 * a tag name, classes and attributes and writes the markup. EmbedImages decides whether barcode
 * and QR images become inline data URIs or URLs of external image services.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Garvifen.BusinessObjects;
using Garvifen.Terminal.Modules;
using Utilities;

namespace PaymentModules.Encashment
{
    /// <summary>
    /// Template is receipt XML with %name% placeholders. Parameters supplies the values under the
    /// same names.
    /// </summary>
    public class CheckToPrint
    {
        public string Template { get; set; }
        public StringDictionary Parameters { get; set; }
    }

    internal class EncashmentCheckToHtmlConverter
    {
        private EncashmentCheckToHtmlConverter(string checkData, bool embedImages)
        {
            SourceData = checkData;
            EmbedImages = embedImages;
        }

        public string SourceData { get; protected set; }
        public bool EmbedImages { get; protected set; }

        public string ToHtml()
        {
            // XDocument.Parse throws an XmlException on input that is not well-formed XML, and
            // nothing here catches it.
            var doc = XDocument.Parse(SourceData);
            var html = new System.Text.StringBuilder();
            if (doc.Root != null)
            {
                for (var child = doc.Root.FirstNode; child != null; child = child.NextNode)
                {
                    html.AppendLine(GetNodeHtml(child));
                    // Only text nodes directly under the root are followed by <br/>; the newlines
                    // AppendLine adds between nodes do not show in rendered HTML, so element
                    // output relies on its own tag, such as a p.
                    if (child.NodeType == System.Xml.XmlNodeType.Text) html.AppendLine("<br/>");
                }
            }
            return html.ToString();
        }

        public static string ToHtml(string checkData, bool embedImages = false)
        {
            var converter = new EncashmentCheckToHtmlConverter(checkData, embedImages);
            return converter.ToHtml();
        }

        /// <summary>
        /// Expects an XElement; GetNodeHtml calls it only after ruling out text nodes. font maps to
        /// p, barcode and qrcode map to self-closing img tags, and any other element keeps its own
        /// name.
        /// </summary>
        internal HtmlTagBuilder GetTagBuilder(XNode node)
        {
            var el = (XElement)node;

            switch (el.Name.LocalName)
            {
                case "font":
                    return new HtmlTagBuilder("p");
                case "barcode":
                    {
                        var tagBuilder = new HtmlTagBuilder("img") { IsAutoClose = true };
                        // With EmbedImages the element's text is drawn as a Code128 data URI, and
                        // max-width keeps the image within the receipt width; otherwise src is a
                        // URL to an external barcode service that carries the text in its query
                        // string.
                        if (EmbedImages)
                        {
                            tagBuilder.AddHtmlAttribute("src", ImageHelper.GetBarcode128DataUri(el.Value, 2));
                            tagBuilder.AddHtmlAttribute("style", "max-width:100%");
                        }
                        else
                        {
                            tagBuilder.AddHtmlAttribute("src",
                                "http://barcode.tec-it.com/barcode.ashx?code=Code128&data=" + (el.Value));
                        }
                        return tagBuilder;
                    }
                case "qrcode":
                    {
                        var tagBuilder = new HtmlTagBuilder("img") { IsAutoClose = true };
                        // Same choice as for barcodes; here the external URL escapes the text with
                        // Uri.EscapeDataString.
                        if (EmbedImages)
                        {
                            tagBuilder.AddHtmlAttribute("src", ImageHelper.GetQrCodeDataUri(el.Value, 6));
                            tagBuilder.AddHtmlAttribute("style", "max-width:100%");
                        }
                        else
                        {
                            tagBuilder.AddHtmlAttribute("src",
                                "http://api.qrserver.com/v1/create-qr-code/?color=000000&bgcolor=FFFFFF&data=" +
                                Uri.EscapeDataString((el.Value)));
                        }
                        return tagBuilder;
                    }
                default:
                    return new HtmlTagBuilder(el.Name.LocalName);
            }
        }

        /// <summary>
        /// Text nodes come back HTML-encoded. For an element, only its first child node is
        /// rendered, recursively, and newlines in that output become &lt;br/&gt;. For example,
        /// &lt;font&gt;  %header%&lt;/font&gt; gives a p element whose content starts with two
        /// &amp;nbsp;. A null node, such as the missing first child of an empty element, yields an
        /// empty string.
        /// </summary>
        public string GetNodeHtml(XNode node)
        {
            if (node == null)
                return string.Empty;

            if (node.NodeType == System.Xml.XmlNodeType.Text)
            {
                // Spaces become &nbsp; so the fixed-width columns of the bill rows survive HTML
                // whitespace collapsing.
                return HttpUtility.HtmlEncode(node.ToString()).Replace(" ", "&nbsp;");
            }
            var tagBuilder = GetTagBuilder(node);
            var element = (XElement)node;
            // For img tags InnerHtml is set but never written, because auto-closed tags skip it.
            tagBuilder.InnerHtml = GetNodeHtml(element.FirstNode).Replace("\n", "<br/>");
            return tagBuilder.ToString();
        }
    }

    internal class HtmlTagBuilder
    {
        private readonly string _tagName;
        private readonly System.Collections.Generic.HashSet<string> _cssClasses =
            new System.Collections.Generic.HashSet<string>();

        private readonly System.Collections.Generic.Dictionary<string, string> _attributes =
            new System.Collections.Generic.Dictionary<string, string>();

        public HtmlTagBuilder(string tagName)
        {
            _tagName = tagName;
        }

        public string InnerHtml { get; set; }
        public bool IsAutoClose { get; set; }

        public void AddCssClass(string cssClass)
        {
            _cssClasses.Add(cssClass);
        }

        /// <summary>
        /// A repeated key is joined with a semicolon rather than replaced: adding style "a" and
        /// then "b" gives style="a;b".
        /// </summary>
        public void AddHtmlAttribute(string key, string value)
        {
            if (_attributes.ContainsKey(key))
            {
                var currentVal = _attributes[key];
                _attributes[key] = currentVal + ";" + value;
            }
            else
            {
                _attributes[key] = value;
            }
        }

        /// <summary>
        /// Writes the opening tag, then the class list with a space after each class (so "x y "),
        /// then each attribute as key="value". Auto-closed tags end with "/&gt;"; other tags get
        /// InnerHtml, a newline and the closing tag.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendFormat("<{0}", _tagName);
            if (_cssClasses.Any())
            {
                stringBuilder.AppendFormat(" class=\"{0}\"",
                    _cssClasses.Aggregate(string.Empty, (s, e) => s + e + " "));
            }
            if (_attributes.Any())
            {
                foreach (var pair in _attributes)
                {
                    stringBuilder.AppendFormat(" {0}=\"{1}\"", pair.Key, pair.Value);
                }
            }
            if (IsAutoClose)
            {
                stringBuilder.Append("/>");
            }
            else
            {
                stringBuilder.Append(">");
                stringBuilder.AppendLine(InnerHtml);
                stringBuilder.AppendFormat("</{0}>", _tagName);
            }
            return stringBuilder.ToString();
        }
    }
}
