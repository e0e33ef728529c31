using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Media;

namespace Garvifen.BusinessObjects.Service
{
    public class ButtonInfo
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int GroupId { get; set; }

        public bool Activated { get; set; }

        public int TypeID { get; set; }

        /// <summary>
        /// Null means the button has no parent.
        /// </summary>
        public int? ParentButtonId { get; set; }

        public Guid Hash { get; set; }

        public Multimedia HotImage { get; set; }

        public Multimedia NormalImage { get; set; }

        public Multimedia UniversalImage { get; set; }

        public Multimedia TopButtonImage { get; set; }

        public Multimedia LogoImage { get; set; }

        public ServiceLanguageDictionaryParam Language { get; set; }

        /// <summary>
        /// May be a lazy sequence; materialize it if it is enumerated more than once.
        /// </summary>
        public IEnumerable<int> ServiceIds { get; set; }
    }
}
