using System;
using Interfaces.ServiceGroup;

namespace Repositories.Group
{
    /// <summary>
    /// One &lt;Group&gt; element of the group dictionary.
    /// </summary>
    public class GroupItem : IGroupItem
    {
        public int ID { get; set; }
        public Uri ImagePath { get; set; }
        public Uri ActiveImagePath { get; set; }
        public Uri RightImagePath { get; set; }
        public int LanguageID { get; set; }
        public int SortOrder { get; set; }
    }
}
