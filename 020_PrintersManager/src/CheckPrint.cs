/*
 * Prints a receipt described as XML markup on one of the given printers and can embed a digital
 * signature of that receipt. PrintCheck loads the XML with whitespace kept, picks the printer,
 * checks its state and walks the tree with the recursive PrintElement. Formatting tags change the
 * printer's FontSettings, and the change lasts only for the tag's children. Control tags (for,
 * is_equal, is_not_equal) choose which children print and how often. Text nodes get %name%
 * parameters filled in, and whitespace nodes become line breaks. The chosen printer, the
 * parameters, the loop counter and the whitespace-skip set are fields, so every recursive call
 * reads and changes the same state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using log4net;
using Printers.Other;
using SettingsConfig;
using Utilities;

namespace PrintersManager
{
    public class CheckPrint : ICheckPrint
    {
        private static readonly ILog Log = LogManager.GetLogger("CheckPrint");

        private readonly SettingsManager _settingsManager = DependencyManager.Resolve<SettingsManager>();

        /// <summary>
        /// Chosen anew by each PrintCheck call. All output and all font state in PrintElement go
        /// through this printer.
        /// </summary>
        private IPrinter _printer;
        /// <summary>
        /// Values that placeholders are looked up in. StringDictionary compares keys without regard
        /// to case.
        /// </summary>
        private StringDictionary _parameters;
        /// <summary>
        /// One counter for every for loop. Text nodes and the is_equal/is_not_equal tests read it
        /// through [i], [i--] and [i++]. A nested for writes to the same field.
        /// </summary>
        private int _iteratorValue;
        /// <summary>
        /// The raw receipt XML, kept so that GetSignature can run the whole receipt through the
        /// signing path again.
        /// </summary>
        private string _printData;
        /// <summary>
        /// Whitespace nodes that must not print a line break. Each entry is removed when that node
        /// is reached, so it suppresses only one visit.
        /// </summary>
        private readonly HashSet<XmlNode> _skippedWhitespace = new HashSet<XmlNode>();

        public CheckPrint()
        {
            _printer = null;
            _parameters = null;
        }

        public virtual string DigitalSignature { get; protected set; }

        public virtual void PrintCheck(List<IPrinter> localPrinters, string printData, StringDictionary parameters, bool fullCutt, bool useSecondPrinter = false, bool checkPrinterState = true, bool isEncashment = false)
        {
            // Whitespace must be preserved because each whitespace node in the markup is printed
            // as a newline. Without this setting the layout would lose its line breaks.
            var xmlDoc = new XmlDocument { PreserveWhitespace = true };
            _printData = printData;
            xmlDoc.LoadXml(printData);

            if (xmlDoc.DocumentElement == null)
            {
                throw new InvalidOperationException("Чек не содержит корневого элемента!");
            }

            int printerIndex;
            // If the root has no printer attribute, or the value is not a number, TryParse leaves
            // the index at 0.
            int.TryParse(GetAttrValue(xmlDoc.DocumentElement, "printer"), out printerIndex);

            // useSecondPrinter forces index 1. An index past the end falls back to the first
            // printer. For example, printer="3" with two printers uses printers[0]. An empty list
            // gives null.
            _printer = localPrinters.ElementAtOrDefault(useSecondPrinter ? 1 : printerIndex) ?? localPrinters.FirstOrDefault();
            _parameters = parameters;

            if (_printer == null)
            {
                throw new InvalidOperationException("Принтер для печати не найден!");
            }

            // The state check can be turned off by the caller. When it is on, any state other than
            // OK stops printing before anything is sent.
            if (checkPrinterState && _printer.PrinterState != PrinterState.OK)
            {
                throw new InvalidOperationException("Печать чека. Статус принтера " + Enum.GetName(_printer.PrinterState.GetType(), _printer.PrinterState) + " не позволяет распечатать чек");
            }

            // The printer's own text-as-image setting is saved here. A root with type="image" then
            // turns the setting on for this receipt only, and the saved value is put back at the
            // end.
            var textAsImage = _printer.PrinterTextAsImage;
            if (GetAttrValue(xmlDoc.DocumentElement, "type") == "image")
            {
                _printer.PrinterTextAsImage = true;
            }

            PrintElement(xmlDoc.DocumentElement);

            // The reset runs once, after the whole tree has printed, and before the final cut.
            _printer.ResetPrintParams();

            // A receipt printed as an image is always fully cut, even when the caller did not ask
            // for a cut.
            if (fullCutt || _printer.PrinterTextAsImage)
            {
                _printer.FullCuttingPaper();
            }

            _printer.PrinterTextAsImage = textAsImage;
        }

        /// <summary>
        /// Prints one node and, for ordinary elements, its children. Font settings are saved on
        /// entry and restored on exit, so a tag such as b or font affects only its own subtree.
        /// QrCode is not among the saved values; it is cleared when a text node prints the QR code.
        /// </summary>
        private void PrintElement(XmlNode element)
        {
            var font = _printer.FontSettings.Font;
            var aligning = _printer.FontSettings.AlignType;
            var charSpace = _printer.FontSettings.CharSpacing;
            var underline = _printer.FontSettings.Underline;
            var bold = _printer.FontSettings.Bold;
            var italic = _printer.FontSettings.Italic;
            var barcode = _printer.FontSettings.Barcode;
            var barcodeC = _printer.FontSettings.BarcodeTypeC;
            var charSize = _printer.FontSettings.CharSize;

            switch (element.NodeType)
            {
                case XmlNodeType.Element:
                    // Tag names are matched here in lower case. The tag names in the child loop
                    // below are compared as written.
                    switch (element.Name.ToLower())
                    {
                        // Sets character spacing from the value attribute. It applies to the
                        // children and is restored when the element ends.
                        case "charspace":
                            foreach (XmlAttribute attr in element.Attributes)
                            {
                                if (attr.Name == "value")
                                {
                                    _printer.FontSettings.CharSpacing = Convert.ToInt32(attr.Value);
                                }
                            }
                            break;
                        // A cut_paper element's children are never visited, so any content inside
                        // it is ignored.
                        case "cut_paper":
                            _printer.FullCuttingPaper();
                            Thread.Sleep(1000);
                            break;
                        // If the element already holds text, breaking out lets the child loop
                        // print that text as usual.
                        case "signature":
                            if (!string.IsNullOrEmpty(element.InnerText))
                            {
                                break;
                            }

                            // The signature is written into the XML node itself. The recursive
                            // call then finds non-empty text and prints it through the branch
                            // above.
                            element.InnerText = GetSignature();
                            DigitalSignature = element.InnerText;
                            PrintElement(element);
                            // Returning here skips this call's child loop, which would print the
                            // signature a second time. The inner call has already restored the
                            // font settings.
                            return;
                        // Like barcode, this only raises a flag, and the next text node is printed
                        // as a barcode.
                        case "barcodetypec":
                            _printer.FontSettings.BarcodeTypeC = true;
                            break;
                        // The image is fetched from the src URL and printed as a bitmap. Any
                        // download, decode or print error is logged, and the rest of the receipt
                        // still prints.
                        case "img":
                            {
                                string stringUrl = element.Attributes?["src"].Value;

                                if (string.IsNullOrEmpty(stringUrl))
                                {
                                    break;
                                }

                                try
                                {
                                    Bitmap webImage;
                                    using (var client = new WebClient())
                                    {
                                        var stream = client.OpenRead(element.Attributes?["src"].Value);
                                        webImage = new Bitmap(stream);
                                        stream.Flush();
                                        stream.Close();
                                    }

                                    _printer.PrintImage(webImage);
                                } 
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }

                                break;
                            }
                        case "for":
                            {
                                var startParameter = element.Attributes["start_value"].Value;
                                var endParameter = element.Attributes["end_value"].Value;

                                int startValue;
                                int endValue;

                                // A bound that contains % is read as a parameter name with every %
                                // removed. If the parameter is missing or not a number, the bound
                                // is 0.
                                if (startParameter.Contains("%"))
                                {
                                    int.TryParse(_parameters[startParameter.Replace("%", string.Empty)], out startValue);
                                }
                                else
                                {
                                    int.TryParse(startParameter, out startValue);
                                }

                                if (endParameter.Contains("%"))
                                {
                                    int.TryParse(_parameters[endParameter.Replace("%", string.Empty)], out endValue);
                                }
                                else
                                {
                                    int.TryParse(endParameter, out endValue);
                                }

                                // The line break right after the closing for tag is suppressed
                                // once, so the loop adds no blank line of its own.
                                DeleteExtraWhitespace(element);

                                // The upper bound is exclusive. With start_value="1" and
                                // end_value="%count%" where count is "3", the children print for i
                                // = 1 and i = 2. A start that is not below the end prints nothing.
                                _iteratorValue = startValue;
                                while (_iteratorValue < endValue)
                                {
                                    foreach (XmlNode node in element.ChildNodes)
                                    {
                                        PrintElement(node);
                                    }
                                    _iteratorValue++;
                                }

                                break;
                            }
                        // Only name, align and size are read. A size that is not a number is
                        // ignored, and the current size is kept.
                        case "font":
                            foreach (XmlAttribute attr in element.Attributes)
                            {
                                switch (attr.Name.ToLower())
                                {
                                    case "name":
                                        _printer.FontSettings.Font = PropertiesConverter.ToFont(attr.Value);
                                        break;
                                    case "align":
                                        _printer.FontSettings.AlignType = PropertiesConverter.ToAlignType(attr.Value);
                                        break;
                                    case "size":
                                        {
                                            int size;

                                            if (int.TryParse(attr.Value, out size))
                                            {
                                                _printer.FontSettings.CharSize = size;
                                            }

                                            break;
                                        }
                                }
                            }
                            break;
                        // Before the newline, the size of a font block just before this tag is
                        // applied, so the break's line height matches that block.
                        case "br":
                            SetFontSize(element);
                            _printer.PrintText(Environment.NewLine, false);
                            break;
                        // The flags b, i, u, barcode and qrcode are set for this subtree only. The
                        // text nodes below read them.
                        case "b":
                            _printer.FontSettings.Bold = true;
                            break;
                        case "i":
                            _printer.FontSettings.Italic = true;
                            break;
                        case "u":
                            _printer.FontSettings.Underline = true;
                            break;
                        case "barcode":
                            _printer.FontSettings.Barcode = true;
                            break;
                        case "qrcode":
                            _printer.FontSettings.QrCode = true;
                            break;
                        case "is_equal":
                            {
                                var value1 = element.Attributes["value1"].Value;
                                var value2 = element.Attributes["value2"].Value;

                                // Replacements run in this fixed order: [i] on both values, then
                                // [i--] on value1 only, then [i++] on value2 only. With i = 2,
                                // value1 "%type[i]%" becomes "%type2%".
                                if (value1.Contains("[i]"))
                                {
                                    value1 = value1.Replace("[i]", _iteratorValue.ToString());
                                }

                                if (value2.Contains("[i]"))
                                {
                                    value2 = value2.Replace("[i]", _iteratorValue.ToString());
                                }

                                if (value1.Contains("[i--]"))
                                {
                                    value1 = value1.Replace("[i--]", (_iteratorValue - 1).ToString());
                                }

                                if (value2.Contains("[i++]"))
                                {
                                    value2 = value2.Replace("[i++]", (_iteratorValue + 1).ToString());
                                }

                                // A value that contains % has all % signs removed and is looked up
                                // as a parameter. A missing parameter compares as an empty string.
                                // A value with no % is compared as literal text.
                                var valueFirst = value1.Contains("%") ? (_parameters.ContainsKey(value1.Replace("%", string.Empty)) ? _parameters[value1.Replace("%", string.Empty)] : string.Empty) : value1;
                                var valueSecond = value2.Contains("%") ? (_parameters.ContainsKey(value2.Replace("%", string.Empty)) ? _parameters[value2.Replace("%", string.Empty)] : string.Empty) : value2;

                                // The comparison is ordinal and case-sensitive. If the values
                                // match, the children print, and the line break after the closing
                                // tag is kept.
                                if (valueFirst.Equals(valueSecond))
                                {
                                    foreach (XmlNode node in element.ChildNodes)
                                    {
                                        PrintElement(node);
                                    }
                                }
                                else
                                {
                                    // If the test fails, the whitespace after the tag is
                                    // suppressed once, so a skipped block leaves no empty line.
                                    DeleteExtraWhitespace(element);
                                }

                                break;
                            }
                        // This mirrors is_equal with the test reversed: the children print only
                        // when the two resolved values differ.
                        case "is_not_equal":
                            {
                                var firstParameter = element.Attributes["value1"].Value;
                                var secondParameter = element.Attributes["value2"].Value;

                                if (firstParameter.Contains("[i]"))
                                {
                                    firstParameter = firstParameter.Replace("[i]", _iteratorValue.ToString());
                                }

                                if (secondParameter.Contains("[i]"))
                                {
                                    secondParameter = secondParameter.Replace("[i]", _iteratorValue.ToString());
                                }

                                if (firstParameter.Contains("[i--]"))
                                {
                                    firstParameter = firstParameter.Replace("[i--]", (_iteratorValue - 1).ToString());
                                }

                                if (secondParameter.Contains("[i++]"))
                                {
                                    secondParameter = secondParameter.Replace("[i++]", (_iteratorValue + 1).ToString());
                                }

                                var valueFirst = firstParameter.Contains("%") ? (_parameters.ContainsKey(firstParameter.Replace("%", string.Empty)) ? _parameters[firstParameter.Replace("%", string.Empty)] : string.Empty) : firstParameter;
                                var valueSecond = secondParameter.Contains("%") ? (_parameters.ContainsKey(secondParameter.Replace("%", string.Empty)) ? _parameters[secondParameter.Replace("%", string.Empty)] : string.Empty) : secondParameter;

                                if (!valueFirst.Equals(valueSecond))
                                {
                                    foreach (XmlNode node in element.ChildNodes)
                                    {
                                        PrintElement(node);
                                    }
                                }
                                else
                                {
                                    DeleteExtraWhitespace(element);
                                }

                                break;
                            }
                    }

                    break;
                case XmlNodeType.Text:
                    string value = element.InnerText;

                    // Splitting on % makes every other piece a possible parameter name. For "Sum:
                    // %sum% rub" the piece "sum" is found, and "%sum%" is replaced with its value.
                    foreach (var parameter in value.Split('%'))
                    {
                        // An [i] inside a name is looked up with the loop counter. With i = 3,
                        // "%name[i]%" looks up "name3" and replaces the whole "%name[i]%".
                        var parameterValue = parameter.Contains("[i]") ? parameter.Replace("[i]", _iteratorValue.ToString()) : parameter;

                        if (_parameters.ContainsKey(parameterValue))
                        {
                            value = value.Replace("%" + parameter + "%", _parameters[parameterValue]);
                        }
                    }

                    // After a control tag, lines made only of whitespace are removed from this
                    // text, so hidden or repeated blocks leave no stray blank lines.
                    if (element.PreviousSibling != null)
                    {
                        if (element.PreviousSibling.Name == "is_not_equal" || element.PreviousSibling.Name == "is_equal" || element.PreviousSibling.Name == "for")
                        {
                            value = Regex.Replace(value, @"^\s+$[\r\n]*", "", RegexOptions.Multiline);
                        }
                    }

                    // Barcode, then code-C barcode, then QR code are checked in that order. The
                    // flag that matched is cleared, so only this one text node is printed as a
                    // code.
                    if (_printer.FontSettings.Barcode)
                    {
                        _printer.PrintBarcode(value);
                        _printer.FontSettings.Barcode = false;
                    }
                    else if (_printer.FontSettings.BarcodeTypeC)
                    {
                        _printer.PrintBarcode(value);
                        _printer.FontSettings.BarcodeTypeC = false;
                    }
                    else if (_printer.FontSettings.QrCode)
                    {
                        _printer.PrintQrCode(value);
                        _printer.FontSettings.QrCode = false;
                    }
                    else
                    {
                        _printer.PrintText(value, false);
                    }

                    break;
                case XmlNodeType.Whitespace:
                    // If the node was marked by DeleteExtraWhitespace, it is consumed here without
                    // printing. Otherwise it becomes a newline at the size taken from a preceding
                    // font block.
                    if (_skippedWhitespace.Remove(element))
                    {
                        break;
                    }
                    SetFontSize(element);
                    _printer.PrintText(Environment.NewLine, false);
                    break;
            }

            // Control elements and cut_paper are excluded because their own branches have already
            // handled their children. For every other element, the children are printed here in
            // document order.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (element.Name != "for" && element.Name != "is_equal" && element.Name != "is_not_equal" && element.Name != "cut_paper")
                {
                    PrintElement(node);
                }
            }

            // Restoring on exit keeps formatting scoped. Without it, a b tag would make the rest
            // of the receipt bold.
            _printer.FontSettings.Font = font;
            _printer.FontSettings.AlignType = aligning;
            _printer.FontSettings.CharSize = charSize;
            _printer.FontSettings.CharSpacing = charSpace;
            _printer.FontSettings.Underline = underline;
            _printer.FontSettings.Bold = bold;
            _printer.FontSettings.Italic = italic;
            _printer.FontSettings.Barcode = barcode;
            _printer.FontSettings.BarcodeTypeC = barcodeC;
        }

        /// <summary>
        /// This skips at most one whitespace node, and only the one immediately after the
        /// element, on its next visit.
        /// </summary>
        private void DeleteExtraWhitespace(XmlNode element)
        {
            // Only whitespace that directly follows the element is marked. If a text node follows
            // instead, nothing is skipped.
            if (element.NextSibling != null && element.NextSibling.NodeType == XmlNodeType.Whitespace)
            {
                _skippedWhitespace.Add(element.NextSibling);
            }
        }

        /// <summary>
        /// Sets the character size from the size attribute of a font node found in the previous
        /// sibling. If none is found, the current size is kept.
        /// </summary>
        private void SetFontSize(XmlNode element)
        {
            XmlNode fontNode = null;
            var prev = element.PreviousSibling;

            if (prev != null)
            {
                // The previous sibling is used if it is itself a font node. Otherwise its children
                // are searched through GetFontNode.
                fontNode = (prev.Name == "font") ? prev : GetFontNode(prev);
            }

            if (fontNode != null && fontNode.Attributes != null)
            {
                var size = fontNode.Attributes["size"];

                int charSize;
                if (size != null && int.TryParse(size.Value, out charSize))
                {
                    _printer.FontSettings.CharSize = charSize;
                }
            }
        }

        private static XmlNode GetFontNode(XmlNode element)
        {
            if (element != null)
            {
                if (element.Name == "font")
                {
                    return element;
                }

                if (element.HasChildNodes)
                {
                    // FirstOrDefault returns the direct child whose subtree contains a font node.
                    // That child is the font node itself only when the font is a direct child.
                    return element.ChildNodes.Cast<XmlNode>().FirstOrDefault(o => GetFontNode(o) != null);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the attribute is absent. PrintCheck then treats the printer index as 0
        /// and the type as not "image".
        /// </summary>
        private static string GetAttrValue(XmlElement element, string name)
        {
            if (element.HasAttributes && element.Attributes[name] != null)
            {
                return element.Attributes[name].Value;
            }

            return null;
        }

        /// <summary>
        /// Another implementation is resolved from DependencyManager and run over the same XML and
        /// parameters with no printer list. The UnsignedPart it produces is signed, and the
        /// signature is returned as Base64 text.
        /// </summary>
        private string GetSignature()
        {
            var check = DependencyManager.Resolve<IXmlCheckPrint>();
            check.PrintCheck(null, _printData, _parameters, false, false, true, false);
            return Convert.ToBase64String(DependencyManager.Resolve<DigitalSignatureProvider.Interfaces.IDigitalSignatureProvider>().Sign(check.UnsignedPart));
        }
    }
}
