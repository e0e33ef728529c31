using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using Interfaces.Printers;

namespace PrintersManager
{
    /// <summary>
    /// Renders a receipt template instead of a printer, with the same parameters, loops and
    /// conditions CheckPrint prints with. Text is the template's XML with the parameters put into
    /// its text nodes, as EncashmentCheckToHtmlConverter reads it. The plain text before the first
    /// empty "signature" element is UnsignedPart, the part CheckPrint has signed; localPrinters is
    /// not used.
    /// </summary>
    public class XmlCheckPrint : IXmlCheckPrint
    {
        private StringDictionary _parameters;
        private StringBuilder _text;
        private string _unsignedPart;
        private int _iteratorValue;

        public string Text { get; private set; }

        public string UnsignedPart { get; set; }

        public string DigitalSignature { get; private set; }

        public void PrintCheck(List<IPrinter> localPrinters, string printData, StringDictionary parameters, bool fullCutt, bool useSecondPrinter = false, bool checkPrinterState = true, bool isEncashment = false)
        {
            // Whitespace must be kept because Render turns each whitespace node into a line break;
            // without it the template's line layout is lost.
            var xmlDoc = new XmlDocument { PreserveWhitespace = true };
            xmlDoc.LoadXml(printData);
            _parameters = parameters ?? new StringDictionary();
            _text = new StringBuilder();
            // Null means no empty "signature" element has been met yet during this call.
            _unsignedPart = null;
            _iteratorValue = 0;

            Render(xmlDoc.DocumentElement);

            // With no empty "signature" element, the whole rendered text counts as unsigned.
            UnsignedPart = _unsignedPart ?? _text.ToString();
            // Only Text nodes are changed here; whitespace nodes stay as they are. Loops are not
            // expanded, so "[i]" takes the value the last loop left.
            foreach (XmlNode node in xmlDoc.SelectNodes("//text()"))
                if (node.NodeType == XmlNodeType.Text)
                    node.Value = Substitute(node.Value);
            Text = xmlDoc.OuterXml;
        }

        private void Render(XmlNode node)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Text:
                    _text.Append(Substitute(node.InnerText));
                    return;
                case XmlNodeType.Whitespace:
                    // A whole whitespace node gives one line break, however many line breaks it
                    // holds.
                    _text.Append(Environment.NewLine);
                    return;
                case XmlNodeType.Element:
                    break;
                default:
                    return;
            }

            // Element names are matched case-insensitively.
            switch (node.Name.ToLower())
            {
                case "br":
                    _text.Append(Environment.NewLine);
                    break;
                case "cut_paper":
                    return;
                case "signature":
                    // Only the first empty "signature" marks where the unsigned part ends. A
                    // non-empty one sets DigitalSignature and is then rendered like any element.
                    if (string.IsNullOrEmpty(node.InnerText))
                    {
                        if (_unsignedPart == null)
                            _unsignedPart = _text.ToString();
                        return;
                    }
                    DigitalSignature = node.InnerText;
                    break;
                case "for":
                    // Attributes may be numbers or "%name%". Unparsable values give 0, and a
                    // missing attribute throws. The end is exclusive: start 1 and end 4 render the
                    // children for 1, 2 and 3.
                    _iteratorValue = Number(node.Attributes["start_value"].Value);
                    var endValue = Number(node.Attributes["end_value"].Value);
                    for (; _iteratorValue < endValue; _iteratorValue++)
                        RenderChildren(node);
                    return;
                case "is_equal":
                case "is_not_equal":
                    // "[i--]" is read only in value1 and "[i++]" only in value2. At i = 3,
                    // "%sum[i--]%" becomes "%sum2%".
                    var equal = Value(node.Attributes["value1"].Value.Replace("[i--]", (_iteratorValue - 1).ToString()))
                        == Value(node.Attributes["value2"].Value.Replace("[i++]", (_iteratorValue + 1).ToString()));
                    if (equal == (node.Name.ToLower() == "is_equal"))
                        RenderChildren(node);
                    return;
            }

            RenderChildren(node);
        }

        private void RenderChildren(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
                Render(child);
        }

        /// <summary>
        /// "%name%" is the parameter's value ("" when unknown); anything else is itself.
        /// </summary>
        private string Value(string text)
        {
            text = text.Replace("[i]", _iteratorValue.ToString());
            // Any "%" makes the whole text a parameter name with every "%" removed, so "a%b" looks
            // up "ab".
            return text.Contains("%") ? _parameters[text.Replace("%", string.Empty)] ?? string.Empty : text;
        }

        private int Number(string text)
        {
            // A value that does not parse gives 0.
            int.TryParse(Value(text), out var number);
            return number;
        }

        private string Substitute(string value)
        {
            // Every piece between "%" signs is tried as a name. In "%a% and %b%" the piece " and "
            // is tried too. Unknown names keep their "%" signs.
            foreach (var parameter in value.Split('%'))
            {
                var name = parameter.Replace("[i]", _iteratorValue.ToString());
                if (_parameters.ContainsKey(name))
                    value = value.Replace("%" + parameter + "%", _parameters[name]);
            }

            return value;
        }
    }
}
