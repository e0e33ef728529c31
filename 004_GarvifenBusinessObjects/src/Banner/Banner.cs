using System;
using System.Runtime.Serialization;
using Garvifen.BusinessObjects.Media;

namespace Garvifen.BusinessObjects.Banner
{
	[DataContract(Name = "Banner", Namespace = "")]
	public class Banner
	{
		/// <summary>
		/// Not a data member, so it is lost in serialization. It is used only while Image is null.
		/// </summary>
		private Uri imagePath;

		#region Identifiers

		/// <summary>
		/// Id 0 is not written.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int Id { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Multimedia Image { get; set; }

		#endregion

		/// <summary>
		/// Refernce (service, menu item, etc.) this banner is assigned to.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public ReferenceTypes ReferenceType { get; set; }

		/// <summary>
		/// Reference object id.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int ReferenceObjectId { get; set; }

		public Uri ImagePath
		{
			get
			{
				// When Image is set, the setter's value is ignored. new Uri throws for a null or
				// relative LocalPath.
				if (Image != null) return new Uri(Image.LocalPath); 
				return imagePath;
			}
			set { imagePath = value; }
		}

		/// <summary>
		/// Banner type.
		/// </summary>
		[DataMember]
		public BannerType BannerType { get; set; }

		/// <summary>
		/// Banner display mode.
		/// </summary>
		[DataMember]
		public BannerShowMode ShowMode { get; set; } 
	}
}
