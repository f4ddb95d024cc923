/*
 * Holds one image reference for XML serialization. XmlSerializer writes each property as a
 * lowercase attribute (source, height, width or alt) on the image's element, not as a child
 * element.
 */
using System.Xml.Serialization;

namespace ZalleVo.IE_Extensions
{
	[XmlTypeAttribute()]
	public class Image
	{
		private string _Source;
		private int _Height;
		private int _Width;
		private string _Alt;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "source")]
		public string Source
		{
			get
			{
				return this._Source;
			}
			set
			{
				this._Source = value;
			}
		}

        /// <summary>
        /// Height and Width are ints, so a size that was never set is still written, as 0, rather
        /// than left out.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "height")]
        public int Height
		{
			get
			{
				return this._Height;
			}
			set
			{
				this._Height = value;
			}
		}

        [System.Xml.Serialization.XmlAttribute(AttributeName = "width")]
        public int Width
		{
			get
			{
				return this._Width;
			}
			set
			{
				this._Width = value;
			}
		}

        [System.Xml.Serialization.XmlAttribute(AttributeName = "alt")]
        public string Alt
		{
			get
			{
				return this._Alt;
			}
			set
			{
				this._Alt = value;
			}
		}
	}
}
