/*
 * Describes one suggestion entry for XML serialization. Text, Description and Url become child
 * elements, and an optional nested Image is written as its own element carrying attributes;
 * SearchSuggestion gathers these entries in its Section list.
 */
using System.Xml.Serialization;

namespace ZalleVo.IE_Extensions
{
	[XmlTypeAttribute()]
	public class Item
	{
		
		private string _Text;

		
		private string _Description;

		
		private string _Url;

		
		private Image _Image;

		
		[System.Xml.Serialization.XmlElementAttribute()]
		public string Text
		{
			get
			{
				return this._Text;
			}
			set
			{
				this._Text = value;
			}
		}

		
		/// <summary>
		/// IsNullable=false makes a null value leave the element out instead of writing it marked
		/// as nil.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=false)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				this._Description = value;
			}
		}

		
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=false)]
		public string Url
		{
			get
			{
				return this._Url;
			}
			set
			{
				this._Url = value;
			}
		}

		
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=false)]
		public Image Image
		{
			get
			{
				return this._Image;
			}
			set
			{
				this._Image = value;
			}
		}
	}
}
