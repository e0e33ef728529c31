using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Garvifen.BusinessObjects.Enums;
using Interfaces.ServiceGroup;

namespace Repositories.Group
{
    /// <summary>
    /// The service groups' images, sort order and text uid, read from Groups.xml beside the
    /// program: &lt;Groups&gt;&lt;Group ID="1" SortOrder="2" LanguageID="100" ImagePath="..."
    /// ActiveImagePath="..." RightImagePath="..."/&gt;&lt;/Groups&gt;. A group that the file does not
    /// list sorts last and has no images; without the file every group is such a group.
    /// </summary>
    public class XmlGroupDictionary : Repository, IGroupDictionary
    {
        public const string FileName = "Groups.xml";

        private Dictionary<int, IGroupItem> _items;

        public string FilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

        public InitializePriority InitPriority => InitializePriority.Other;

        public bool IsInitialized { get; private set; }

        public bool Initialize()
        {
            Reload();
            IsInitialized = true;
            return true;
        }

        public void Uninitialize()
        {
            _items = null;
            IsInitialized = false;
        }

        /// <summary>
        /// A file that cannot be read is logged and leaves the previous items in place.
        /// </summary>
        public void Reload()
        {
            if (!File.Exists(FilePath))
            {
                _items = _items ?? new Dictionary<int, IGroupItem>();
                return;
            }
            try
            {
                _items = XDocument.Load(FilePath).Root.Elements("Group")
                    .Select(x => (IGroupItem)new GroupItem
                    {
                        ID = (int)x.Attribute("ID"),
                        SortOrder = (int?)x.Attribute("SortOrder") ?? int.MaxValue,
                        LanguageID = (int?)x.Attribute("LanguageID") ?? 0,
                        ImagePath = ToUri((string)x.Attribute("ImagePath")),
                        ActiveImagePath = ToUri((string)x.Attribute("ActiveImagePath")),
                        RightImagePath = ToUri((string)x.Attribute("RightImagePath"))
                    })
                    .GroupBy(x => x.ID)
                    .ToDictionary(g => g.Key, g => g.First());
            }
            catch (Exception e)
            {
                Logger.Error("XmlGroupDictionary Reload Error", e);
                _items = _items ?? new Dictionary<int, IGroupItem>();
            }
        }

        public Uri GetImage(int groupId) => Find(groupId)?.ImagePath;

        public Uri GetActiveImage(int groupId) => Find(groupId)?.ActiveImagePath;

        public Uri GetRightImage(int groupId) => Find(groupId)?.RightImagePath;

        public int GetSortOrder(int groupId) => Find(groupId)?.SortOrder ?? int.MaxValue;

        public int GetUid(int groupId) => Find(groupId)?.LanguageID ?? 0;

        /// <summary>
        /// The file is read on the first look-up when start-up has not read it.
        /// </summary>
        private IGroupItem Find(int groupId)
        {
            if (_items == null)
                Reload();
            return _items.TryGetValue(groupId, out var item) ? item : null;
        }

        private static Uri ToUri(string path)
        {
            return string.IsNullOrEmpty(path) ? null : new Uri(path, UriKind.RelativeOrAbsolute);
        }
    }
}
