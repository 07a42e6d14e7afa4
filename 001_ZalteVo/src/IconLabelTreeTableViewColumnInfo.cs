/*
 * Turns icon-label cell data into a column info of type "IconLabel", copying the label text and a
 * base64 form of the image.
 */
using System;
using System.Runtime.Serialization;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
	[DataContract]
	internal class IconLabelTreeTableViewColumnInfo : GeneralTreeTableViewColumnInfo
	{
		public IconLabelTreeTableViewColumnInfo(IconLabelTreeTableViewCellData data)
			: base("")
		{
			Type = "IconLabel";

			if (data != null)
			{
				// Labels that are not strings are not copied.
				if (data.Label is string)
				{
					Label = data.Label.ToString();
				}
				if (data.Image != null)
				{
					Image = ImageConverterHelper.ImageToBase64Sting(data.Image);
				}
			}
		}

		public bool ShouldSerializeImage()
		{
			return !String.IsNullOrEmpty(Image);
		}

		[DataMember(Name = "Image", Order = 3)]
		public string Image { get; set; }
	}
}
