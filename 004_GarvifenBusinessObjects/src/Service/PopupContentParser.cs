namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Тип фрагмента popup-контента услуги.
    /// </summary>
    public enum PopupContentKind
    {
        /// <summary>
        /// Обычный текст (включая HTML-теги).
        /// </summary>
        Text = 0,

        /// <summary>
        /// Изображение, закодированное в base64 (содержимое тега img).
        /// </summary>
        Image = 2,

        /// <summary>
        /// QR-код, содержимое тега qr.
        /// </summary>
        QrCode = 1,
        Qr = QrCode
    }

    /// <summary>
    /// Фрагмент popup-контента услуги.
    /// </summary>
    public class PopupContentSegment
    {
        /// <summary>
        /// Создает экземпляр <see cref="PopupContentSegment"/>.
        /// </summary>
        /// <param name="kind">Тип фрагмента.</param>
        /// <param name="value">Значение: текст, base64 картинки или содержимое QR-кода.</param>
        public PopupContentSegment(PopupContentKind kind, string value)
        {
            this.Kind = kind;
            this.Value = value;
        }

        /// <summary>
        /// Тип фрагмента.
        /// </summary>
        public PopupContentKind Kind { get; private set; }

        /// <summary>
        /// Значение: текст, base64 картинки или содержимое QR-кода.
        /// </summary>
        public string Value { get; private set; }
    }

    /// <summary>
    /// Парсер popup-контента услуг.
    /// </summary>
    public static class PopupContentParser
    {
        /// <summary>
        /// Имя тега-обертки по умолчанию.
        /// </summary>
        public const string DefaultTextWrapper = "c";

        /// <summary>
        /// The lazy group ends each tag at its first matching close, and the backreference ties the
        /// close to the same name. Because of IgnoreCase, &lt;QR&gt;…&lt;/qr&gt; still matches. The
        /// opening tag may contain only whitespace, not attributes, and Singleline lets the content
        /// span lines.
        /// </summary>
        private static readonly Regex MediaTagRegex = new Regex(
            "<(qr|img)\\s*>(.*?)</\\1\\s*>",
            RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Тег-обертка всего контента с необязательными атрибутами.
        private static readonly Regex RootTagRegex = new Regex(
            "^\\s*<([a-zA-Z]+)(\\s[^>]*)?>(.*)</\\1\\s*>\\s*$",
            RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Проверяет, есть ли в тексте теги медиа-контента (qr/img), в том числе внутри тега-оборотки.
        /// </summary>
        /// <param name="text">Исходный текст попапа из настроек услуги.</param>
        /// <returns><c>true</c>, если в тексте есть qr/img, иначе <c>false</c> (обычный текст услуги).</returns>
        public static bool HasMedia(string text)
        {
            return !string.IsNullOrEmpty(text) && MediaTagRegex.IsMatch(text);
        }

        /// <summary>
        /// Разбирает popup-контент услуги на фрагменты.
        /// Поддерживает опциональный тег-обертку вокруг всего контента
        /// (например, &lt;c&gt;&lt;qr&gt;...&lt;/qr&gt;&lt;/c&gt; и &lt;c&gt;&lt;img&gt;...&lt;/img&gt;&lt;/c&gt;),
        /// при этом само имя тега-обертки возвращается наружу для применения нужного формата.
        /// </summary>
        /// <param name="text">Исходный текст попапа из настроек услуги.</param>
        /// <param name="textWrapper">
        /// Имя тега-обертки всего контента (<see cref="DefaultTextWrapper"/>, если обертки нет).
        /// </param>
        /// <returns>Упорядоченный список фрагментов контента.</returns>
        public static IList<PopupContentSegment> Parse(string text, out string textWrapper)
        {
            textWrapper = DefaultTextWrapper;
            var result = new List<PopupContentSegment>();

            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            // Тег, обернувший весь контент, считается оберткой, если это не qr/img,
            // внутри нет его же закрывающего тега и есть хотя бы один qr/img.
            Match root = RootTagRegex.Match(text);
            // The root pattern is greedy and case-sensitive on the tag name, so it runs to the
            // last closing tag of that name. For "<b>x</b><qr>1</qr><b>y</b>" the inner part
            // contains "</b", so the text is not treated as wrapped. "<c>plain</c>" without qr or
            // img keeps its tags and the default wrapper.
            if (root.Success
                && !IsMediaTag(root.Groups[1].Value)
                && root.Groups[3].Value.IndexOf("</" + root.Groups[1].Value, StringComparison.Ordinal) < 0
                && MediaTagRegex.IsMatch(root.Groups[3].Value))
            {
                textWrapper = root.Groups[1].Value;
                text = root.Groups[3].Value;
            }

            int lastIndex = 0;
            foreach (Match match in MediaTagRegex.Matches(text))
            {
                // This is the text before the current tag. AddText trims whitespace and br tags at
                // its edges and drops it when nothing is left.
                AddText(result, text.Substring(lastIndex, match.Index - lastIndex));

                string content = match.Groups[2].Value.Trim();
                // An empty or blank qr or img tag produces no segment, but lastIndex still moves
                // past it, so the tag text is dropped from the output.
                if (content.Length > 0)
                {
                    PopupContentKind kind = string.Equals(match.Groups[1].Value, "qr", StringComparison.OrdinalIgnoreCase)
                                                ? PopupContentKind.QrCode
                                                : PopupContentKind.Image;
                    result.Add(new PopupContentSegment(kind, content));
                }

                lastIndex = match.Index + match.Length;
            }

            // This is the text after the last tag, or the whole text when no tag matched.
            AddText(result, text.Substring(lastIndex));

            return result;
        }

        /// <summary>
        /// Разбирает popup-контент услуги на фрагменты (обертка контента не требуется).
        /// </summary>
        /// <param name="text">Исходный текст попапа из настроек услуги.</param>
        /// <returns>Упорядоченный список фрагментов контента.</returns>
        public static IList<PopupContentSegment> Parse(string text)
        {
            // Returns the same segments; the wrapper name is discarded.
            string unusedWrapper;
            return Parse(text, out unusedWrapper);
        }

        /// <summary>
        /// Декодирует картинку popup-окна (base64), включая префикс data-URI (data:image/...;base64,...).
        /// Пробельные символы отбрасываются.
        /// </summary>
        /// <param name="value">Значение тега &lt;img&gt; - base64 либо data-URI.</param>
        /// <returns>Сырые байты картинки либо <c>null</c>, если значение пустое или не base64.</returns>
        public static byte[] DecodeImage(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // The comma is searched for in the untrimmed value, while the prefix check ignores
            // leading whitespace. Example: "data:image/png;base64,AAAA" becomes "AAAA". A value
            // without the data: prefix keeps any commas and fails decoding below.
            int commaIndex = value.IndexOf(',');
            if (value.TrimStart().StartsWith("data:", StringComparison.OrdinalIgnoreCase) && commaIndex >= 0)
            {
                value = value.Substring(commaIndex + 1);
            }

            // Removes all whitespace, including line breaks inside the base64 body, before
            // decoding.
            value = Regex.Replace(value, "\\s+", string.Empty);
            if (value.Length == 0)
            {
                return null;
            }

            try
            {
                // Bad base64 returns null instead of throwing, so callers need to check only for
                // null.
                return Convert.FromBase64String(value);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static bool IsMediaTag(string name)
        {
            return string.Equals(name, "qr", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "img", StringComparison.OrdinalIgnoreCase);
        }

        private static void AddText(List<PopupContentSegment> result, string text)
        {
            text = TrimLineBreaks(text);
            if (text.Length > 0)
            {
                result.Add(new PopupContentSegment(PopupContentKind.Text, text));
            }
        }

        private static string TrimLineBreaks(string text)
        {
            // Strips runs of whitespace and br tags (<br>, <br/>, <BR />) only at the start and
            // end. Example: "<br/>\n Hi <br>" becomes "Hi". br tags inside the text are kept.
            return Regex.Replace(
                text,
                "^(\\s|<br\\s*/?>)+|(\\s|<br\\s*/?>)+$",
                string.Empty,
                RegexOptions.IgnoreCase);
        }
    }
}
