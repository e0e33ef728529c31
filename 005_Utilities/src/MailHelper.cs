/*
 * Turns HTML with inline base64 data-URI images into an HTML alternate view whose images travel as
 * linked resources. CreateHtmlView rewrites each matching src attribute to a cid: reference and
 * attaches the decoded bytes under that content id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;

namespace Utilities
{
    /// <summary>
    /// Містить функції, що упрощують роботу з електронною поштою.
    /// </summary>
    public static class MailHelper
    {
        /// <summary>
        /// The captured quote makes the closing quote match the opening one and is reused in the
        /// replacement; whitespace inside the base64 data is accepted.
        /// </summary>
        private static readonly Regex DataUriImageRegex = new Regex(
            @"src\s*=\s*(?<quote>[""'])data:image/(?<subtype>[a-zA-Z0-9.+-]+);base64,(?<data>[A-Za-z0-9+/=\s]+)\k<quote>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static AlternateView CreateHtmlView(string html)
        {
            var linkedResources = new List<LinkedResource>();

            var processedHtml = string.IsNullOrEmpty(html)
                ? string.Empty
                : DataUriImageRegex.Replace(html, match =>
                {
                    var subtype = match.Groups["subtype"].Value;
                    // Invalid base64 makes Convert.FromBase64String throw a FormatException out of
                    // CreateHtmlView; the stream is passed to the LinkedResource and not disposed
                    // here.
                    var stream = new MemoryStream(Convert.FromBase64String(match.Groups["data"].Value));
                    var resource = new LinkedResource(stream, "image/" + subtype)
                    {
                        ContentId = Guid.NewGuid().ToString("N"),
                        TransferEncoding = TransferEncoding.Base64,
                    };
                    linkedResources.Add(resource);
                    var quote = match.Groups["quote"].Value;
                    // The N format gives a GUID of 32 hex digits without hyphens, and the src
                    // keeps its original quote style.
                    return "src=" + quote + "cid:" + resource.ContentId + quote;
                });

            var view = AlternateView.CreateAlternateViewFromString(processedHtml, Encoding.UTF8, MediaTypeNames.Text.Html);
            foreach (var resource in linkedResources)
            {
                view.LinkedResources.Add(resource);
            }
            return view;
        }
    }
}
